/*
 * Popup browser wrapper built on BrowserBase. It logs every console message and JavaScript message
 * from its page, attaches an empty frame-load-end handler, and loads its fixed address.
 */
using System.Windows.Forms;
using CefSharp.WinForms;
using CefSharp;
using lanrilin.Controls;

namespace lanrilin
{
    public class BrowserPopup : BrowserBase
    {
        private static string address = "https://www.baidu.com/";

        /// <summary>
        /// The handlers are attached here instead of in AfterInit, so they are hooked only after
        /// the base constructor has finished creating the browser.
        /// </summary>
        public BrowserPopup(Form form) : base(form, address)
        {
            browser.ConsoleMessage += DoConsoleMessage;
            browser.JavascriptMessageReceived += DoJavascriptMessage;
            browser.FrameLoadEnd += Browser_FrameLoadEnd;
            browser.Load(address);
        }

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
        }

        /// <summary>
        /// Console输出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // The log line puts the source and level first, then the line number and the message
            // text.
            Log.WriterNormalLog(string.Format("{0} [{1}] {2} => {3}",
                                                e.Source,
                                                e.Level,
                                                e.Line,
                                                e.Message
                                                ));
        }

        public static void DoJavascriptMessage(object sender, JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} => {1} {2}",
                                                e.Browser,
                                                e.Frame.Name,
                                                e.Message
                                                ));
        }
    }
}
