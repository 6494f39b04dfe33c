/*
 * Starts the embedded Chromium runtime for the whole process. Command-line switches turn off GPU
 * rendering and proxy lookup, and a custom resource scheme served by ResourceSchemeHandlerFactory
 * is registered for the app's own pages. Every setting and scheme registration has to be made
 * before Cef.Initialize, and the cross-origin whitelist entry is added only after it.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Linq;
using System.Windows.Forms;
using lanrilin.EventHandlers;

namespace lanrilin.Controls
{
    public class CefHelper
    {
        /// <summary>
        /// 全局只需初始化依次即可
        /// </summary>
        public static void InitCef()
        {
            Log.WriterNormalLog("Cef 初始化开始......");
            Cef.EnableHighDPISupport();

            CefSharpSettings.ConcurrentTaskExecution = true;
            CefSettings set = new CefSettings();
            set.CefCommandLineArgs.Add("disable-gpu", "1");
            set.CefCommandLineArgs.Add("disable-gpu-compositing", "1");
            set.CefCommandLineArgs.Add("enable-begin-frame-scheduling", "1");
            set.CefCommandLineArgs.Add("disable-gpu-vsync", "1");
            set.CefCommandLineArgs.Add("disable-direct-write", "1");
            set.CefCommandLineArgs.Add("proxy-auto-detect", "0");
            set.CefCommandLineArgs.Add("no-proxy-server", "1");
            set.CefCommandLineArgs.Add("enable-media-stream", "1");
            set.CefCommandLineArgs.Add("disable-pinch", "1");

            // Passes a V8 flag that caps the JavaScript old-generation heap at 800 MB.
            set.CefCommandLineArgs.Add(@"--js-flags", "--max_old_space_size=800");//设置默认内存
           
            set.SetOffScreenRenderingBestPerformanceArgs();
            set.LogSeverity = LogSeverity.Disable;
            // The scheme is marked local, secure, fetch-enabled and CORS-enabled, so pages served
            // from Configs.DomainName under it act as a secure origin.
            set.RegisterScheme(new CefCustomScheme
            {
                SchemeName = ResourceSchemeHandlerFactory.SchemeName,
                SchemeHandlerFactory = new ResourceSchemeHandlerFactory(),
                IsFetchEnabled = true,
                IsLocal = true,
                IsCorsEnabled = true,
                IsSecure = true,
                DomainName = Configs.DomainName//域名，对应页面的源
            });
            
            // CefSharp allows Initialize only once per process, which is why this method must be
            // called once.
            Cef.Initialize(set, performDependencyCheck: true, browserProcessHandler: null);
            // XMLHttpRequest跨域访问，只对本程序的页面
            Cef.AddCrossOriginWhitelistEntry(Configs.Scheme + "://" + Configs.DomainName, "https", "", true);
        }
    }
}
