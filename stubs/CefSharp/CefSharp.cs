// Stand-in for CefSharp (the embedded Chromium browser), which these machines cannot run and no
// registry serves. It holds only the types and members that lanrilin calls. The browser control
// shows its address, resolves pages through the registered scheme handler, raises the load events
// and prints the scripts it is asked to run; PageConsole.cs plays the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum CefState { Default, Enabled, Disabled }
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable = 99 }
    public enum CefReturnValue { Cancel, Continue, ContinueAsync }
    public enum CefErrorCode { None = 0, Aborted = -3, NameNotResolved = -105 }
    public enum CefMenuCommand { NotFound = -1 }
    [Flags] public enum CefEventFlags { None = 0 }
    public enum BindingOptionsKind { Default }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public string DomainName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
        public bool IsFetchEnabled { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCorsEnabled { get; set; }
        public bool IsSecure { get; set; }
    }

    public class CefSettings
    {
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public LogSeverity LogSeverity { get; set; }
        internal List<CefCustomScheme> Schemes { get; } = new List<CefCustomScheme>();

        public void RegisterScheme(CefCustomScheme scheme)
        {
            Schemes.Add(scheme);
        }

        public void SetOffScreenRenderingBestPerformanceArgs()
        {
        }
    }

    public static class Cef
    {
        internal static List<CefCustomScheme> Schemes { get; private set; } = new List<CefCustomScheme>();

        public static void EnableHighDPISupport()
        {
        }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck = true, object browserProcessHandler = null)
        {
            Schemes = new List<CefCustomScheme>(settings.Schemes);
            PageConsole.StartIfAsked();
            return true;
        }

        // The page console runs no page script, so there is no cross-origin request to let through.
        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomain, bool allowTargetSubdomains)
        {
            return true;
        }
    }

    public class BrowserSettings
    {
        public BrowserSettings(bool autoDispose = false)
        {
        }

        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
        public CefState WebSecurity { get; set; }
        public string DefaultEncoding { get; set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public interface IJavascriptCallback : IDisposable
    {
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class JavascriptObjectRepository
    {
        internal readonly Dictionary<string, object> Objects = new Dictionary<string, object>();
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            lock (Objects) Objects[name] = objectToBind;
        }
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface ICallback : IDisposable
    {
        void Continue();
        void Cancel();
    }

    public interface IResourceHandler
    {
        CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback);
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public class ResourceHandler : IResourceHandler
    {
        public long? ResponseLength { get; set; }
        public string MimeType { get; set; } = "text/html";
        public int StatusCode { get; set; } = 200;
        public Stream Stream { get; set; }

        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            callback.Continue();
            return CefReturnValue.Continue;
        }
    }

    public interface IWebBrowser
    {
        string Address { get; }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void CloseBrowser(bool forceClose);
        void ShowDevTools(object windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0);
    }

    public interface IFrame
    {
        string Name { get; }
        string Url { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null);
    }

    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem);
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Source { get; set; }
        public LogSeverity Level { get; set; }
        public int Line { get; set; }
        public string Message { get; set; }
    }

    public class JavascriptMessageReceivedEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
        public IFrame Frame { get; set; }
        public object Message { get; set; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
        public IFrame Frame { get; set; }
        public string Url { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
        public IFrame Frame { get; set; }
        public string Url { get; set; }
        public int HttpStatusCode { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
        public bool IsLoading { get; set; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }
        public IFrame Frame { get; set; }
        public CefErrorCode ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string FailedUrl { get; set; }
    }
}
