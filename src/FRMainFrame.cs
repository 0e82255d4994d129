/*
 * Main MDI window. At construction it reads the last chosen endoscope index from the ini file's
 * select/index into the static SelectIndex and makes sure the photo folder exists. On load it
 * opens FrmVideo as an owned window and passes itself, and photo previews then appear among its
 * MDI children.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace AltaVo
{
    /// <summary>
    /// 主窗口：照片预览窗口的 MDI 容器，启动时打开内窥镜拍照窗口。
    /// </summary>
    public class FRMainFrame : Form
    {
        /// <summary>
        /// Static and writable, so a different ini file can be set before the constructor reads it.
        /// </summary>
        public static string iniPath = Path.Combine(Application.StartupPath, "config.ini");
        /// <summary>
        /// 上次选择的内窥镜序号（ini 中 select/index）
        /// </summary>
        public static string SelectIndex = "";

        public FRMainFrame()
        {
            this.IsMdiContainer = true;
            this.Text = "内窥镜";
            this.WindowState = FormWindowState.Maximized;
            // A missing file, section or key gives "".
            SelectIndex = new IniFile(iniPath).IniReadValue("select", "index");
            // FrmVideo 保存照片的目录
            Directory.CreateDirectory(Application.StartupPath + "\\tempnkjimg");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FrmVideo frm = new FrmVideo(this);
            frm.Owner = this;
            frm.Show();
        }
    }
}
