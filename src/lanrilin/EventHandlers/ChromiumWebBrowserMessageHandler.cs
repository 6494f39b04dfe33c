/*
 * Writes two kinds of browser output to the normal log: console messages with their source, level
 * and line, and messages posted from JavaScript.
 */
using CefSharp;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ChromiumWebBrowserMessageHandler
    {
        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Log.WriterNormalLog($"{e.Source} [{e.Level}] {e.Line} => {e.Message}");
        }
        public static void DoJavascriptMessage(object sender,JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog($"{e.Browser} => Action => {e.Message}");
        }
    }
}
