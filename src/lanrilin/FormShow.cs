using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using lanrilin.Popup;

namespace lanrilin
{
    /// <summary>
    /// 程序主窗口
    /// </summary>
    public class FormShow : Form
    {
        public FormShow()
        {
            Text = "lanrilin";
            Size = new Size(1024, 700);
            App.frmShow = this;
            Controls.Add(App.init(this));
            var popup = new Frm_Popup();
            App.popupObj = new BrowserPopup(popup);
            popup.Controls.Add(App.popupObj.browser);
        }

        /// <summary>
        /// 页面显示关闭提示框时（showTipsDialog隐藏了关闭按钮）不关闭，closeCancel或CloseMainForm显示关闭按钮后可关闭
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = App.isClose && !ControlBox;
            base.OnFormClosing(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            App.secondaryScreen = Screen.AllScreens.FirstOrDefault(s => !s.Primary);
            if (App.secondaryScreen != null)
            {
                var formBack = new FormBack { StartPosition = FormStartPosition.Manual, Bounds = App.secondaryScreen.Bounds };
                App.frmBack = formBack;
                formBack.Show();
                App.CreateBrowserBack(formBack);
            }
        }
    }
}
