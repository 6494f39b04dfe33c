using System.Drawing;
using System.Windows.Forms;
using lanrilin.Controls;

namespace lanrilin.Popup
{
    /// <summary>
    /// 弹出窗口，showPopup时显示
    /// </summary>
    public class Frm_Popup : Form
    {
        public Frm_Popup()
        {
            Text = "lanrilin";
            Size = new Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;
            // 关闭按钮只隐藏弹出窗口，showPopup可再次显示
            FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); } };
        }

        public void init()
        {
            App.mainform.InvokeOnUiThreadIfRequired(() =>
            {
                Show();
                Activate();
            });
        }
    }
}
