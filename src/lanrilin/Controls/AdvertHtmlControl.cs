/*
 * Rotates the second screen through cached advert pages in one embedded browser, moving on every
 * 10 seconds. Init wires the timer and loads the list. InitAds can be called again to rebuild the
 * list from the current settings and adverts, which restarts at the first page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using lanrilin.Files;

namespace lanrilin.Controls
{
    /// <summary>
    /// 副屏广告：依次显示各广告页面
    /// </summary>
    public class AdvertHtmlControl : UserControl
    {
        /// <summary>
        /// 显示广告时的设置值（show_ad）
        /// </summary>
        public string showad = "1";
        private ChromiumWebBrowser browser;
        private readonly Timer timer = new Timer { Interval = 10000 };
        private List<string> pages = new List<string>();
        private int index;

        public void Init()
        {
            // Call Init once; each call adds another Tick handler.
            timer.Tick += (s, e) => Next();
            InitAds();
        }

        public void InitAds()
        {
            var setting = UserHelper.settings?.setting?.show_ad;
            showad = string.IsNullOrEmpty(setting) ? "1" : setting;
            // Only show_ad "1" shows adverts; any other value empties the list and hides the
            // control. Adverts without a cached HTML file are skipped, and a Url ending in
            // /ads/spring.jpg maps to cache/spring.html.
            pages = showad != "1" ? new List<string>() : UserHelper.adItems
                .Where(FileManager.Instance.IsHtmlFileExist)
                .Select(item => Path.GetFileNameWithoutExtension(item.Url.Substring(item.Url.LastIndexOf("/") + 1)))
                .Select(name => $"{Configs.Scheme}://{Configs.DomainName}/advert/cache/{name}.html")
                .ToList();
            // Starts at -1 so the Next call below shows page 0.
            index = -1;
            // A single page has nothing to rotate.
            timer.Enabled = pages.Count > 1;
            Next();
        }

        private void Next()
        {
            if (pages.Count == 0)
            {
                Visible = false;
                return;
            }
            Visible = true;
            index = (index + 1) % pages.Count;
            if (browser == null)
            {
                // The browser is created on first use with the current page and is reused
                // afterwards.
                browser = new ChromiumWebBrowser(pages[index]) { Dock = DockStyle.Fill };
                Controls.Add(browser);
            }
            else
            {
                browser.Load(pages[index]);
            }
        }

        public void AdControlDispose()
        {
            timer.Dispose();
            browser?.Dispose();
            browser = null;
            Dispose();
        }
    }
}
