using CefSharp;
using CefSharp.WinForms;
using lanrilin.Controls;

namespace lanrilin.EventHandlers
{
    public static class ChromiumWebBrowserLoadHandler
    {
        public static void DoLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            Log.WriterNormalLog($"LoadingStateChanged: IsLoading={e.IsLoading}");
        }

        /// <summary>
        /// 加载失败时显示错误页面
        /// </summary>
        public static void DoLoadError(object sender, LoadErrorEventArgs e)
        {
            Log.WriterNormalLog($"LoadError: {e.FailedUrl} {e.ErrorCode} {e.ErrorText}");
            ((ChromiumWebBrowser)sender).LoadHtml(ChromiumRegisterResourceHandler.GetErrorPageHtml(e.ErrorText, e.FailedUrl), e.FailedUrl);
        }

        public static void DoFrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            Log.WriterNormalLog($"FrameLoadStart: {e.Url}");
        }

        public static void DoFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Log.WriterNormalLog($"FrameLoadEnd: {e.Url} {e.HttpStatusCode}");
        }
    }
}
