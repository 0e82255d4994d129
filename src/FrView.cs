/*
 * Shows one image filling the form, scaled with Zoom so its aspect ratio is kept.
 */
using System.Drawing;
using System.Windows.Forms;
namespace AltaVo
{
    /// <summary>
    /// 图片预览窗口
    /// </summary>
    public class FrView : Form
    {
        public FrView(Image img)
        {
            PictureBox pic = new PictureBox();
            pic.Dock = DockStyle.Fill;
            pic.SizeMode = PictureBoxSizeMode.Zoom;
            pic.Image = img;
            this.Controls.Add(pic);
        }
    }
}
