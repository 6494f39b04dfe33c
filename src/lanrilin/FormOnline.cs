using System.Windows.Forms;
using CefSharp;
using lanrilin.Browser;
using Newtonsoft.Json.Linq;

namespace lanrilin
{
    /// <summary>
    /// 在线版窗口
    /// </summary>
    public class FormOnline : Form
    {
        public FormOnline(Form owner, string param)
        {
            Text = "lanrilin";
            Size = owner.Size;
            StartPosition = FormStartPosition.CenterParent;
            var browserBase = new BrowserBase(this, App.Config.ONLINEURL + JObject.Parse(param)["url"]);
            browserBase.browser.JavascriptObjectRepository.Register("OnLine", new OnLine(browserBase), true, BindingOptions.DefaultBinder);
            Controls.Add(browserBase.browser);
        }
    }
}
