/*
 * Exposes methods that JavaScript in the online page's embedded Chromium browser can call on the
 * desktop host: it can open developer tools, close the online form, read the current user's token
 * and identifiers, and print a sales slip. The constructor stores the browser and form in static
 * fields, so each new instance replaces the pair every instance works on. Printing blocks until
 * the shared print function finishes, then reports through optional JavaScript callbacks.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using POS.SerialPort;
using System;
using System.Data.SQLite;
using System.Windows.Forms;
using lanrilin.Controls;
using lanrilin.Files;

namespace lanrilin.Browser
{
    /// <summary>
    /// 在线版js调用本地方法
    /// </summary>
    public class OnLine
    {
        public OnLine(BrowserBase browserBase)
        {
            _instanceBrowser = browserBase.browser;
            // The cast throws InvalidCastException if mainform is not a FormOnline.
            _instanceMainForm = (FormOnline)browserBase.mainform;
        }

        #region 在线版js调用本地方法
        /// <summary>
        /// 打开开发者工具
        /// </summary>
        public void showDevTools()
        {
            _instanceBrowser.GetBrowser().ShowDevTools(null, 0, 0);
        }
        /// <summary>
        /// 关掉网页，回到登录界面
        /// </summary>
        public void switchwindow()
        {
            try
            {
                _instanceBrowser.ExecuteScriptAsync("localStorage.clear()");
                // The order matters: storage is cleared through the browser before it is disposed,
                // and App.frmOnLine is released before the form closes.
                _instanceBrowser.Dispose();
                App.frmOnLine = null;
                // WinForms controls must be closed on their own thread, so the close is marshalled
                // through App.mainform.
                App.mainform.InvokeOnUiThreadIfRequired(_instanceMainForm.Close);
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the JavaScript caller gets no error back.
                Controls.Log.WriterNormalLog(ex.Message);
            }
        }
        /// <summary>
        /// 获取accesstoken
        /// </summary>
        /// <returns></returns>
        public string getaccesstoken()
        {
            // Every "Bearer " occurrence is removed, so "Bearer abc" yields "abc", and a token
            // without the prefix comes back unchanged.
            return Controls.UserHelper.userinfo.Accesstoken.Replace("Bearer ", "");
        }
        /// <summary>
        /// 获取用户编号
        /// </summary>
        /// <returns></returns>
        public string getsysuid()
        {
            return Controls.UserHelper.userinfo.Sysuid;
        }
        /// <summary>
        /// 获取班次号
        /// </summary>
        /// <returns></returns>
        public string getsyssid()
        {
            return Controls.UserHelper.userinfo.Syssid;
        }
        /// <summary>
        /// 打印销货单
        /// </summary>
        /// <param name="jsonText"></param>
        public void PrintPOS(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // GetAwaiter().GetResult() blocks this call until printing ends and lets an
                // exception reach the catch unwrapped.
                var response = App.common_print_function.ExecuteAsync(jsonText).GetAwaiter().GetResult();
                // A non-success response becomes an exception, so its Message reaches JavaScript
                // through the same onfail path.
                if (!response.Success) throw new Exception(response.Message);

                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintPOS success");
                }
            }
            catch (Exception ex)
            {
                // With no onfail callback, the error is swallowed silently.
                if (onfail != null)
                {
                    // 把错误信息返回给js
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }


        #endregion

        #region 在线版变量
        /// <summary>
        /// These are static, so they are shared by all instances and hold the browser and form from
        /// the most recent constructor call.
        /// </summary>
        private static ChromiumWebBrowser _instanceBrowser = null;
        private static FormOnline _instanceMainForm = null;
        #endregion
    }
}
