/*
 * Saves every browser download into a download folder under the program's base directory without
 * asking, and logs each finished download.
 */
using System;
using System.IO;
using CefSharp;
using lanrilin.Controls;

namespace lanrilin.Browser
{
    /// <summary>
    /// 保存页面下载的文件（程序目录下的download）
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            using (callback)
            {
                // GetFileName keeps only the file-name part of the suggested name, so the file
                // always lands in that folder; false means no save dialog.
                callback.Continue(Path.Combine(folder, Path.GetFileName(downloadItem.SuggestedFileName)), false);
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem)
        {
            if (downloadItem.IsComplete)
            {
                Log.WriterNormalLog("下载完成:" + downloadItem.FullPath);
            }
        }
    }
}
