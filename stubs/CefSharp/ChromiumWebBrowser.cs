// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a plain control that shows its address,
// loads addresses on a registered scheme through that scheme's handler (printing
// "load <url> <status> <mime type> <bytes>"), raises the load events, and prints each script it
// is asked to run as "script: <text>". Any other address raises LoadError.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame
    {
        internal static readonly List<ChromiumWebBrowser> Live = new List<ChromiumWebBrowser>();

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            lock (Live) Live.Add(this);
            Application.Idle += OnIdle;
        }

        private bool started;

        public string Address { get; private set; }
        public bool IsBrowserInitialized { get; private set; }
        public BrowserSettings BrowserSettings { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public IDownloadHandler DownloadHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public IBrowser GetBrowser() => this;
        public IFrame MainFrame => this;
        string IFrame.Name => "";
        string IFrame.Url => Address;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Start();
        }

        // The browser starts once the code that made it has finished: when its handle is made, or
        // when the thread that made it is next idle (a browser in a hidden panel has no handle).
        private void OnIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnIdle;
            Start();
        }

        private void Start()
        {
            if (started)
                return;
            started = true;
            Load(Address);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Address ?? "", Font, Brushes.Black, 4, 4);
        }

        public void Load(string url)
        {
            Task.Run(() => Navigate(url));
        }

        private void Navigate(string url)
        {
            Address = url;
            BeginInvokeIfCreated(Invalidate);
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { Browser = this, IsLoading = true });
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs { Browser = this, Frame = this, Url = url });
            string error = "ERR_NAME_NOT_RESOLVED";
            try
            {
                var handler = Resolve(url);
                if (handler != null)
                {
                    var callback = new RequestCallback();
                    handler.ProcessRequestAsync(new Request { Url = url }, callback);
                    callback.Done.Wait(TimeSpan.FromSeconds(60));
                    if (callback.Continued && handler is ResourceHandler resource)
                    {
                        long bytes = resource.Stream == null ? 0 : resource.Stream.Length;
                        PageConsole.Print($"load {url} {resource.StatusCode} {resource.MimeType} {bytes}");
                        IsBrowserInitialized = true;
                        FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs { Browser = this, Frame = this, Url = url, HttpStatusCode = resource.StatusCode });
                        LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { Browser = this, IsLoading = false });
                        return;
                    }
                    error = "ERR_ABORTED";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            PageConsole.Print($"loaderror {url} {error}");
            LoadError?.Invoke(this, new LoadErrorEventArgs
            {
                Browser = this, Frame = this, FailedUrl = url, ErrorText = error,
                ErrorCode = error == "ERR_ABORTED" ? CefErrorCode.Aborted : CefErrorCode.NameNotResolved
            });
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs { Browser = this, IsLoading = false });
        }

        /// <summary>Shows the given HTML in place of the page at url.</summary>
        public void LoadHtml(string html, string url)
        {
            Address = url;
            IsBrowserInitialized = true;
            PageConsole.Print($"load {url} 200 text/html {System.Text.Encoding.UTF8.GetByteCount(html)}");
            BeginInvokeIfCreated(Invalidate);
        }

        internal static IResourceHandler Resolve(string url)
        {
            var uri = new Uri(url);
            var scheme = Cef.Schemes.FirstOrDefault(s => string.Equals(s.SchemeName, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(s.DomainName) || string.Equals(s.DomainName, uri.Host, StringComparison.OrdinalIgnoreCase)));
            return scheme?.SchemeHandlerFactory?.Create(null, null, scheme.SchemeName, new Request { Url = url });
        }

        public void Reload()
        {
            Load(Address);
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null)
        {
            PageConsole.Print("script: " + script);
            return Task.FromResult(new JavascriptResponse { Success = true });
        }

        public void ExecuteScriptAsync(string script)
        {
            EvaluateScriptAsync(script);
        }

        public void ShowDevTools(object windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0)
        {
            PageConsole.Print("devtools: " + Address);
        }

        /// <summary>As CEF's default DoClose: once the browser closes, its top-level window is asked to close.</summary>
        public void CloseBrowser(bool forceClose)
        {
            lock (Live) Live.Remove(this);
            IsBrowserInitialized = false;
            var form = FindForm();
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke(new Action(form.Close));
        }

        protected override void Dispose(bool disposing)
        {
            lock (Live) Live.Remove(this);
            IsBrowserInitialized = false;
            base.Dispose(disposing);
        }

        private void BeginInvokeIfCreated(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                try { BeginInvoke(action); } catch (InvalidOperationException) { }
            }
        }

        private class Request : IRequest
        {
            public string Url { get; set; }
        }

        private class RequestCallback : ICallback
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public bool Continued;
            public void Continue() { Continued = true; Done.Set(); }
            public void Cancel() { Done.Set(); }
            public void Dispose() { }
        }
    }
}
