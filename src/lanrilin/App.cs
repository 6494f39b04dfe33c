/*
 * Static hub shared by the whole application. It holds the open forms, the main and
 * secondary-screen browser wrappers, the card-reader mode, the server configuration and the main
 * form, and it provides helpers for the login browser, scanner output, the online window and
 * memory trimming. init must run first, because ScanerHook_BarCodeEvent and Switchwindow both use
 * the BrowserShow it creates.
 */
using System;
using System.Data;
using System.Windows.Forms;
using lanrilin.Controls;
using lanrilin.Browser;
using CefSharp;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using POS.Core.Model;
using System.Xml.Serialization;

namespace lanrilin
{
    public class App
    {
        internal static string Printers
        {
            get
            {
                return Utils.getPrinters();
            }
        }

        /// <summary>
        /// Replaces any existing BrowserBack. The previous one is not closed here.
        /// </summary>
        internal static void CreateBrowserBack(FormBack formBack)
        {
            browserBackObj = new BrowserBack(formBack);
        }

        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, IntPtr minSize, IntPtr maxSize);

        /// <summary>
        /// Forces a full garbage collection and then shrinks the process working set. It logs which
        /// class and method called it, together with msg.
        /// </summary>
        public static void ClearMemory(string msg = "")
        {
            var st = new StackTrace();
            // Frame 1 is the method that called ClearMemory, not ClearMemory itself.
            var sf = st.GetFrame(1);
            var callerMethod = sf.GetMethod();
            string name = callerMethod.ReflectedType.Name;
            GC.Collect();//强行释放
            GC.WaitForPendingFinalizers();//等待结束
            // Passing -1 for both sizes asks Windows to trim the working set as far as it can.
            // This API exists only on Windows NT platforms.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)//windows平台有效
            {
                //释放内存 压缩虚拟内存数
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
            }

            Log.WriterNormalLog("ClassName:" + name + " MethodName:" + callerMethod.Name + "......SQL:" + msg);
        }

        public static bool isClose = false;
        public static Form frmOnLine = null;
        public static Form frmBack = null;
        public static Form frmShow = null;

        private static SQLitePlugin plugin = new SQLitePlugin();
        public static BrowserBack browserBackObj = null;
        public static BrowserShow browserShowObj = null;

        /// <summary>
        /// 读卡器类型
        /// 0:不使用
        /// 1:读头
        /// 2:读卡器
        /// </summary>
        public static int useCardReader = 0;
        internal static IJavascriptCallback common_print_function;

        /// <summary>
        /// 副屏幕
        /// </summary>
        internal static Screen secondaryScreen = null;

        /// <summary>
        /// Holds the default server addresses until Configs.SetUpdateConfig replaces it with the
        /// decrypted update configuration.
        /// </summary>
        internal static Configs Config = new Configs();
        /// <summary>
        /// 是否有副屏
        /// </summary>
        internal static bool hasCustomerDisplay = true;

        public App()
        {
        }

        public static string BeforeInit()
        {
            UserHelper.ReadCard_init(null);
            return UserHelper.SendToWebBrowser();
        }

        internal static BrowserPopup popupObj;

        /// <summary>
        /// Keeps form as mainform and returns the browser control so the caller can place it on the
        /// form.
        /// </summary>
        public static Control init(Form form)
        {
            Log.WriterNormalLog("登录画面初始加载......");

            browserShowObj = new BrowserShow(form);
            mainform = form;
            return browserShowObj.browser;
        }

        private delegate void ShowInfoDelegateScaner(ScanerHook.ScanerCodes scanerCodes);

        public static void ScanerHook_BarCodeEvent(ScanerHook.ScanerCodes scanerCodes)
        {
            // The codes are serialized to JSON, and that text is then quoted as a single-quoted
            // JavaScript string literal, so the page logs the JSON text rather than an object.
            browserShowObj.RunJS("console.log(" + Newtonsoft.Json.JsonConvert.ToString(Newtonsoft.Json.JsonConvert.SerializeObject(scanerCodes), '\'') + ");");
        }

        internal static void Switchwindow(string param)
        {
            // While frmOnLine is non-null, calls do nothing, so only one online window exists at a
            // time.
            if (frmOnLine == null)
            {
                frmOnLine = new FormOnline(frmShow, param);
                // BeginInvoke queues the modal ShowDialog on the UI thread and returns at once, so
                // the caller is not blocked while the dialog is open.
                browserShowObj.mainform.BeginInvoke(new Action(() =>
                {
                    frmOnLine.ShowDialog(frmShow);
                    frmShow.Select();
                    frmShow.Focus();
                }));
            }
        }

        /// <summary>
        /// 程序主窗口
        /// </summary>
        public static Form mainform;
    }
}
