using System;
using System.IO.Ports;
using lanrilin.Controls;

namespace POS.SerialPort
{
    /// <summary>
    /// 客显（串口 LED 客户显示屏）
    /// </summary>
    public class CustomerDisplay
    {
        private readonly System.IO.Ports.SerialPort _port;

        /// <summary>
        /// 显示类型（点亮单价、总计、收款、找零指示灯，或清屏）
        /// </summary>
        public CustomerDispiayType DispiayType { get; set; }

        public CustomerDisplay(string port, int baudrate, string stopBits, int databits)
        {
            _port = new System.IO.Ports.SerialPort(port, baudrate, Parity.None, databits, (StopBits)Enum.Parse(typeof(StopBits), stopBits));
        }

        /// <summary>
        /// 清屏：CLR；其他：ESC s n 点亮指示灯，ESC Q A 数据 CR 显示数据
        /// </summary>
        public void DisplayData(string data)
        {
            using (_port)
            {
                _port.Open();
                _port.Write(DispiayType == CustomerDispiayType.Clear ? "\x0C" : "\x1Bs" + (int)DispiayType + "\x1BQA" + data + "\r");
            }
        }
    }
}
