using System.Windows.Forms;

namespace lanrilin
{
    /// <summary>
    /// 副屏窗口：上方广告，下方顾客页面
    /// </summary>
    public class FormBack : Form
    {
        public SplitContainer splitContainer1 = new SplitContainer
        {
            Dock = DockStyle.Fill,
            Orientation = Orientation.Horizontal,
            Panel2Collapsed = true
        };

        public FormBack()
        {
            Text = "lanrilin";
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Controls.Add(splitContainer1);
        }
    }
}
