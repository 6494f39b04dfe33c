/*
 * Shared base for the embedded browser wrappers. The constructor creates a Chromium browser for a
 * given address with fixed settings, and calls the virtual BeforeInit and AfterInit hooks around
 * it. EvaluateScript waits for a script's result, RunJS queues fire-and-forget script on the
 * form's UI thread, and CloseApp shuts down and disposes the browser.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using lanrilin.Controls;

namespace lanrilin
{
    public class BrowserBase
    {
        public Form mainform;
        public ChromiumWebBrowser browser;

        public virtual void BeforeInit()
        {
            Log.WriterNormalLog("BeforeInit");
        }

        public virtual void AfterInit()
        {
            Log.WriterNormalLog("AfterInit");
        }

        /// <summary>
        /// BeforeInit and AfterInit are virtual calls made from this constructor, so overrides run
        /// before the derived class's constructor body and must not depend on its fields.
        /// </summary>
        public BrowserBase(Form form, string address)
        {
            Log.WriterNormalLog("BrowserBase:" + address);
            BeforeInit();

            mainform = form;

            BrowserSettings settings = new BrowserSettings(false)
            {
                FileAccessFromFileUrls = CefState.Disabled,
                UniversalAccessFromFileUrls = CefState.Disabled,
                DefaultEncoding = "UTF-8"
            };
            settings.WebSecurity = CefState.Enabled;
            Log.WriterNormalLog("browser = new ChromiumWebBrowser(address)");
            browser = new ChromiumWebBrowser(address);
            browser.Dock = DockStyle.Fill;
            browser.MenuHandler = new EventHandlers.ChromiumDisableMenuHandler();
            browser.BrowserSettings = settings;
            // Legacy binding lets objects registered in JavascriptObjectRepository be available to
            // the page without the page requesting them through a bind call.
            browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            AfterInit();
        }

        /// <summary>
        /// Blocks the calling thread until the script finishes or the timeout expires. It returns
        /// null when the browser is missing, not yet initialized or being disposed, and also when
        /// evaluation throws, in which case the inner exception's message is logged.
        /// </summary>
        public JavascriptResponse EvaluateScript(string script, TimeSpan timeout)
        {
            JavascriptResponse javascriptResponse = null;
            if (browser != null && browser.IsBrowserInitialized && !browser.IsDisposed && !browser.Disposing)
            {
                try
                {
                    javascriptResponse = browser.EvaluateScriptAsync(script, timeout).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Log.WriterNormalLog((ex.InnerException ?? ex).Message);
                }
            }
            return javascriptResponse;
        }

        public void RunJS(string jsCodeStr)
        {
            // Queued on the form's UI thread without waiting. If the browser is not initialized by
            // the time the queued code runs, the script is dropped without notice.
            mainform.BeginInvoke(new MethodInvoker(() =>
            {
                if (browser.IsBrowserInitialized)
                    browser.EvaluateScriptAsync(jsCodeStr);
            }));
        }

        /// <summary>
        /// Force-closes the native browser if it was initialized, then disposes it and sets the
        /// field to null. Any exception is only logged.
        /// </summary>
        internal void CloseApp()
        {
            try
            {
                if (browser != null && !browser.Disposing)
                {
                    if (browser.IsBrowserInitialized)
                        browser.GetBrowser().CloseBrowser(true);
                    browser.Dispose();
                    browser = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog(ex.Message);
            }
        }
    }
}
