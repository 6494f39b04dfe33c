/*
 * Reads a serial scale on a background thread, cutting the incoming characters into frames at the
 * model's end marker. It raises ExecuteResponse with each weight that parses. The constructor
 * opens the port and starts the thread; ClosePort stops the thread before closing the port.
 * Changed lets callers skip repeats of the last weight they forwarded.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using POS.SerialPort.Common;

namespace POS.SerialPort
{
    /// <summary>
    /// 电子秤串口：读取电子秤发来的每一帧，按型号取出重量
    /// </summary>
    public class RS232
    {
        private readonly System.IO.Ports.SerialPort _port;
        private readonly ElectronicScale _scale;
        private readonly Thread _thread;
        /// <summary>
        /// volatile, so the reading thread sees ClosePort's flag without locking.
        /// </summary>
        private volatile bool _closed;
        /// <summary>
        /// Last weight passed to Changed; starts null, so the first weight always counts as
        /// changed.
        /// </summary>
        private string _last;

        /// <summary>
        /// 读到重量时触发，参数为重量文本
        /// </summary>
        public event ExecuteResponseHandle ExecuteResponse;

        /// <summary>
        /// 把重量送给页面的脚本（{0} 为重量）
        /// </summary>
        public string Script { get; set; }

        public RS232(string port, int baudrate, int databits, Parity parity, StopBits stopBits, string scaleName)
        {
            _scale = ElectronicScaleHelper.GetAllElectronicScale().Find(s => s.Name == scaleName);
            if (_scale == null)
                throw new ArgumentException("不支持的电子秤型号：" + scaleName);
            // The 500 ms read timeout lets the loop recheck _closed at least that often while the
            // scale is silent.
            _port = new System.IO.Ports.SerialPort(port, baudrate, parity, databits, stopBits) { ReadTimeout = 500 };
            _port.Open();
            _thread = new Thread(Read) { IsBackground = true };
            _thread.Start();
        }

        private void Read()
        {
            var frame = "";
            while (!_closed)
            {
                try
                {
                    // A timeout just loops; any other read error ends the thread without raising
                    // anything.
                    frame += (char)_port.ReadChar();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                if (!frame.EndsWith(_scale.End))
                    continue;
                decimal weight;
                // Parsed with the invariant culture, so "." is the decimal point on any system;
                // frames that do not parse are dropped, and "+0001.250" is raised as "1.250".
                if (decimal.TryParse(_scale.Weight(frame.Remove(frame.Length - _scale.End.Length)), NumberStyles.Number, CultureInfo.InvariantCulture, out weight))
                    ExecuteResponse?.Invoke(weight.ToString(CultureInfo.InvariantCulture));
                frame = "";
            }
        }

        /// <summary>
        /// 重量与上次送出的不同时返回 true，并记下它
        /// </summary>
        public bool Changed(string data)
        {
            if (data == _last)
                return false;
            _last = data;
            return true;
        }

        /// <summary>
        /// 先停下读取线程再关闭串口，免得它读到随后打开的串口
        /// </summary>
        public void ClosePort()
        {
            _closed = true;
            // Join waits until the loop notices the flag, at most about one read timeout.
            _thread.Join();
            _port.Close();
        }
    }
}
