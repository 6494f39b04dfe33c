/*
 * Drives the secondary-screen form. Its browser goes into Panel2 of the form's split container,
 * and an advert control fills Panel1. Reload sends data to the page's makeHtml function and shows
 * or hides the browser panel depending on whether screen2ShowList is present. reloadAdvertData and
 * Reload_FromUpSetting rebuild or refresh the adverts. CloseAll releases the advert and the
 * browser held by App.browserBackObj.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lanrilin.Controls;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using POS.Core.Browser;

namespace lanrilin
{
    public class BrowserBack : BrowserBase
    {
        private AdvertHtmlControl advert = null;
        private SplitContainer splitContainer = null;

        private static string address = "https://www.lanrilin.example/screen2.html";

        /// <summary>
        /// The base constructor calls this before this class's constructor body runs. The browser
        /// already exists by then, but splitContainer is still null.
        /// </summary>
        public override void AfterInit()
        {
            browser.ConsoleMessage += DoConsoleMessage;
            browser.JavascriptMessageReceived += DoJavascriptMessage;
        }

        /// <summary>
        /// The base constructor has already created the browser, so it can be added to Panel2
        /// straight away.
        /// </summary>
        public BrowserBack(FormBack form) : base(form, address)
        {
            splitContainer = form.splitContainer1;
            form.splitContainer1.Panel2.Controls.Add(browser);

            reloadAdvertData();
        }

        /// <summary>
        /// Console输出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void DoConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} [{1}] {2} => {3}",
                                                e.Source,
                                                e.Level,
                                                e.Line,
                                                e.Message
                                                ));
        }

        public static void DoJavascriptMessage(object sender, JavascriptMessageReceivedEventArgs e)
        {
            Log.WriterNormalLog(string.Format("{0} => {1} {2}",
                                                e.Browser,
                                                e.Frame.Name,
                                                e.Message
                                                ));
        }

        public void Advert_close()
        {
            if (advert != null)
            {
                advert.AdControlDispose();
            }
        }

        /// <summary>
        /// It starts at 0, so a first call of switchwindow(0) returns early and leaves Panel2 in
        /// whatever state the designer set.
        /// </summary>
        private int priceisshow;
        public void switchwindow(int priceisshow)
        {
            if (this.priceisshow == priceisshow)
                return;
            this.priceisshow = priceisshow;
            if (priceisshow == 1)
            {
                splitContainer.Panel2Collapsed = false;
                // Shows the browser and pads the advert panel with 15% of the container height
                // above and below it. For example, a height of 600 gives 180 / 2 = 90 pixels on
                // each side.
                int im = (int)(splitContainer.Height * 0.3) / 2;
                splitContainer.Panel1.Padding = new Padding(0, im, 0, im);
            }
            else
            {
                splitContainer.Panel2Collapsed = true;
                splitContainer.Panel1.Padding = new Padding(0, 0, 0, 0);
            }
            splitContainer.Panel1.Refresh();
        }

        private void Advert_init()
        {
            // Invoke runs on the panel's UI thread and waits. The first call clears Panel1 and
            // creates the advert control. Later calls only refresh its ads.
            splitContainer.Panel1.Invoke(new Action(() =>
            {
                if (advert == null)
                {
                    splitContainer.Panel1.Controls.Clear();
                    splitContainer.Panel1.Refresh();
                    advert = new AdvertHtmlControl();
                    advert.Init();
                    advert.Dock = DockStyle.Fill;
                    splitContainer.Panel1.Controls.Add(advert);
                }
                else
                {
                    advert.InitAds();
                }
            }));
        }

        //更新当前页面的数据
        public void reloadAdvertData()
        {
            UserHelper.reloadAdvertData();
            //  初始化广告信息
            Advert_init();
        }

        public bool Reload(object data)
        {
            // The data is serialized once and used both as the JavaScript object literal for
            // makeHtml and as the source for the layout check.
            string adData = JsonConvert.SerializeObject(data);
            RunJS("makeHtml(" + adData + ");");

            var obj = JsonConvert.DeserializeObject<Dictionary<string, object>>(adData);
            // A null value hides the browser panel. A payload without this key makes the indexer
            // throw KeyNotFoundException after the makeHtml call has already been queued.
            if (obj["screen2ShowList"] == null)
            {
                splitContainer.Invoke(new Action(() => switchwindow(0)));
            }
            else
            {
                splitContainer.Invoke(new Action(() => switchwindow(1)));
            }

            return true;
        }

        //关闭广告资源
        internal void CloseAll()
        {
            try
            {
                if (App.browserBackObj != null)
                {
                    App.browserBackObj.Advert_close();
                    App.browserBackObj.CloseApp();
                    App.browserBackObj = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        internal void Reload_FromUpSetting()
        {
            // A null or empty show_ad setting counts as "1". Adverts are rebuilt only when the
            // control's current showad value differs from that setting.
            if (advert != null
                  && !advert.showad.Equals(string.IsNullOrEmpty(UserHelper.settings.setting.show_ad) ? "1" : UserHelper.settings.setting.show_ad))
                reloadAdvertData();
        }
    }
}
