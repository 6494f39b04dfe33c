using System;
using System.IO.Ports;
using lanrilin.Controls;
using POS.SerialPort.Common;

namespace POS.SerialPort
{
    public class RS232
    {
        public event ExecuteResponseHandle ExecuteResponse;
        public string Script { get; set; }

        public RS232(string port, int baudrate, int databits, Parity parity, StopBits stopBits, string scaleName)
        {
            throw new NotImplementedException("Serial devices: the scale, the customer display and the separate cash drawer work over serial ports");
        }

        public bool Changed(string data) { throw new NotImplementedException("Serial devices: the scale, the customer display and the separate cash drawer work over serial ports"); }
        public void ClosePort() { throw new NotImplementedException("Serial devices: the scale, the customer display and the separate cash drawer work over serial ports"); }
    }

    public class ElectronicScaleHelper
    {
        public static object GetAllElectronicScale() { throw new NotImplementedException("Serial devices: the scale, the customer display and the separate cash drawer work over serial ports"); }
    }

    public class CustomerDisplay
    {
        public CustomerDispiayType DispiayType { get; set; }
        public CustomerDisplay(string port, int baudrate, string stopBits, int databits) { throw new NotImplementedException("Serial devices: the scale, the customer display and the separate cash drawer work over serial ports"); }
        public void DisplayData(string data) { }
    }
}
