/*
 * Main browser wrapper shown on the login/main form. Its constructor wires load and message events
 * to shared handlers, exposes four .NET objects to page script under fixed names, and sets a
 * download handler. Reload runs UserHelper.BeforeLogin and then reloads the page.
 */
using System.Windows.Forms;
using lanrilin.Controls;
using CefSharp;
using CefSharp.WinForms;
using lanrilin.Browser;
using POS.Core.Browser;

namespace lanrilin
{
    public class BrowserShow : BrowserBase
    {
        /// <summary>
        /// The GUID is generated once, when the type is initialized, so the address differs on each
        /// run of the process but stays the same within a run.
        /// </summary>
        private static string address = "https://www.lanrilin.example/index.html?" + System.Guid.NewGuid().ToString("N");
        public BrowserShow(Form form) : base(form, address)
        {
            Log.WriterNormalLog("address:" + address);
            browser.ConsoleMessage += lanrilin.EventHandlers.ChromiumWebBrowserMessageHandler.DoConsoleMessage;
            browser.JavascriptMessageReceived += lanrilin.EventHandlers.ChromiumWebBrowserMessageHandler.DoJavascriptMessage;
            browser.LoadingStateChanged += lanrilin.EventHandlers.ChromiumWebBrowserLoadHandler.DoLoadingStateChanged;
            browser.LoadError += lanrilin.EventHandlers.ChromiumWebBrowserLoadHandler.DoLoadError;
            browser.FrameLoadStart += lanrilin.EventHandlers.ChromiumWebBrowserLoadHandler.DoFrameLoadStart;
            browser.FrameLoadEnd += lanrilin.EventHandlers.ChromiumWebBrowserLoadHandler.DoFrameLoadEnd;
            // The JavaScript names here are what page script uses. "external" is bound
            // synchronously, while the other three are bound with isAsync true, so their methods
            // return promises in the page.
            browser.JavascriptObjectRepository.Register("external", new Notify(), false, BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("sqlitePlugin", new SQLitePlugin(), true, BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("actionLog", new ActionLog(), true, BindingOptions.DefaultBinder);
            // Each BrowserShow gets its own SyncProcess, but they all share its static semaphore.
            browser.JavascriptObjectRepository.Register("jaldelixSync", new SyncProcess(),true,BindingOptions.DefaultBinder);
            browser.DownloadHandler = new lanrilin.Browser.DownloadHandler();
        }

        public void Reload()
        {
            UserHelper.BeforeLogin();
            browser.Reload();
        }
    }
}
