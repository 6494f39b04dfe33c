/*
 * Picks barcode scans out of keyboard input by timing WM_CHAR messages in the application's own
 * message loop. Start registers the instance as a message filter and Stop removes it. In between,
 * every typed character passes through PreFilterMessage, which calls the action with the collected
 * text when Enter ends a fast burst.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace lanrilin.Controls
{
    /// <summary>
    /// 扫码枪监听：扫码枪像键盘一样快速输入字符并以回车结束。
    /// 在程序自己的消息循环上用消息过滤器取得按键，快速连续输入并以回车结束的字符为一次扫码。
    /// </summary>
    public class ScanerHook : IMessageFilter
    {
        private const int WM_CHAR = 0x102;
        /// <summary>
        /// 扫码枪两次按键的最大间隔(毫秒)，超过则视为人工输入
        /// </summary>
        private const int MaxInterval = 50;

        private readonly Action<ScanerCodes> action;
        private readonly StringBuilder codes = new StringBuilder();
        private int lastTime;

        public ScanerHook(Action<ScanerCodes> action)
        {
            this.action = action;
        }

        public void Start()
        {
            // Removing first keeps repeated Start calls from registering the filter twice.
            Application.RemoveMessageFilter(this);
            Application.AddMessageFilter(this);
        }

        public void Stop()
        {
            Application.RemoveMessageFilter(this);
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_CHAR)
                return false;
            // WM_CHAR carries the character code in WParam.
            var c = (char)(int)m.WParam;
            var now = Environment.TickCount;
            // A gap over 50 ms drops what was collected, so the character after a pause starts a
            // new code and slow typing never builds one.
            if (now - lastTime > MaxInterval)
                codes.Clear();
            lastTime = now;
            // Enter ends a scan; Enter with nothing collected, such as a person pressing Enter
            // after a pause, calls nothing.
            if (c != '\r')
                codes.Append(c);
            else if (codes.Length > 0)
            {
                action(new ScanerCodes { Result = codes.ToString() });
                codes.Clear();
            }
            // Returning false lets every character still reach the focused control.
            return false;
        }

        public class ScanerCodes
        {
            /// <summary>
            /// 扫描到的条码
            /// </summary>
            public string Result { get; set; }
        }
    }
}
