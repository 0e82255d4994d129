/*
 * Shows a live preview from a capture device chosen in the combo box, saves snapshots of the
 * preview as JPEG files and opens them as child windows of the main frame. It also attaches to a
 * USB monitor COM object so that a device button can trigger shots. Start passes GetNewImage to
 * the capture object as the frame callback, and each capture request (photo button, timer1 or
 * timer2) ends in that callback. The first successful callback saves one frame silently, resets
 * the counter and arms timer2, which requests one more capture 400 ms later. timer1 turns the
 * public NeedSplash flag into a capture request once waittimes has counted down.
 */
using DirectX.Capture;
using Interop.hhdusbmcLib;
using CaptureVideo;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
namespace AltaVo
{
    public partial class FrmVideo : System.Windows.Forms.Form, Interop.hhdusbmcLib._IUsbMonitorEvents
    {

        /// <summary>
        /// USB monitor COM object, stays null if construction fails before it is created.
        /// </summary>
        private UsbMonitor mc = null;
        /// <summary>
        /// True only when the capture object and the monitor were both created without an
        /// exception; it gates all monitor work in start, stop and closing.
        /// </summary>
        private bool CanUseUsb = false;

        private FRMainFrame fmain = null;
        /// <summary>
        /// Folder each snapshot is saved to and then read back from.
        /// </summary>
        private string path = Application.StartupPath + "\\tempnkjimg";
        private CaptureClass c = null;
        private int vId = 0;
        private string OpenDateTime = System.DateTime.Now.ToString("MMddHHmmss");
        /// <summary>
        /// Number of saved snapshots; it is reset to 0 after the first silent frame, so the first
        /// shown preview is titled 1.
        /// </summary>
        public int imgnum = 0;
        private Random r = new Random();
        /// <summary>
        /// Time stamp taken when the form is created, used as the prefix of every snapshot file
        /// name.
        /// </summary>
        private string datet = DateTime.Now.ToString("HHmmss");

        public FrmVideo()
        {
            InitializeComponent();
        }
        public FrmVideo(FRMainFrame vid)
        {
            InitializeComponent();
            fmain = vid;


            try
            {
                c = new CaptureClass();

                mc = new Interop.hhdusbmcLib.UsbMonitorClass();

                // If this file is next to the executable, it is installed into the monitor and
                // then deleted, so installation only happens while the file is present.
                string lf = Path.Combine(Application.StartupPath, "BRIVAVEX.dll");
                if (File.Exists(lf))
                {
                    mc.InstallLicense(lf);
                    File.Delete(lf);
                }       

            }
            catch (Exception ex)
            {
                MessageBox.Show("不能使用设备按钮" + ex.Message);
                // Returning here leaves CanUseUsb false and registers no event sink, so preview
                // still works without the device button.
                return;
            }

            CanUseUsb = true;

            // Subscribes this form to the monitor's event interface through COM connection points:
            // it finds the point by the interface GUID and calls Advise with this form. The
            // returned cookie in i is not kept.
            var cpc = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)mc;
            Guid g = typeof(Interop.hhdusbmcLib._IUsbMonitorEvents).GUID;
            System.Runtime.InteropServices.ComTypes.IConnectionPoint cp;
            cpc.FindConnectionPoint(ref g, out cp);
            int i;
            cp.Advise(this, out i);

        }

        /// <summary>
        /// Event-interface handler with no body, so change notifications are ignored.
        /// </summary>
        public void OnChange()
        {

        }










        //关于调用 相机

        // 用于在主线程更新USB设备个数的委托定义
        delegate void RefreshDevicesInMainThreadDelegate();
        // 用于把监视点和监控对象捆绑起来的自定义结构
        struct Monitoring
        {
            public Interop.hhdusbmcLib.Monitoring monitor;
            public Listener listener;
        };

        /// <summary>
        /// Monitor and listener of the current session; monitor stays null until a start reaches
        /// the USB branch, which is why Disconnect is called through ?.
        /// </summary>
        private Monitoring CurrentM;

        private void FrmVideo_Load(object sender, EventArgs e)
        {
            try
            {
                Filter[] ftr = c.GetDriversFilter();
                for (int i = 0; i < ftr.Length; i++)
                {
                    // Each item is the name, padding spaces, a '|' and the moniker; GetFilter
                    // splits on '|' and trims, so the padding does not affect matching.
                    comboBox1.Items.Add(ftr[i].Name + "                                                              |" + ftr[i].MonikerString);
                }
                int sv = 0;
                // Restores the saved selection only if it parses as an integer below the item
                // count; "3" with two items keeps no selection.
                if (int.TryParse(FRMainFrame.SelectIndex, out sv))
                {
                    if (sv < this.comboBox1.Items.Count)
                        this.comboBox1.SelectedIndex = sv;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void btnStartStop_Click(object sender, EventArgs e)
        {
            try
            {
                // The button text doubles as the start/stop state.
                if (btnStartStop.Text == "开始")
                {
                    // The index is written to the ini file and to FRMainFrame.SelectIndex so the
                    // next Load preselects it.
                    new IniFile(FRMainFrame.iniPath).IniWriteValue("select", "index", comboBox1.SelectedIndex.ToString());
                    FRMainFrame.SelectIndex = comboBox1.SelectedIndex.ToString();
                    if (this.comboBox1.SelectedItem == null)
                    {
                        MessageBox.Show("先选择内窥镜！");
                        return;
                    }
                    Capture.FrameCapHandler GetNewImageEventHandle = new Capture.FrameCapHandler(GetNewImage);
                    Filter currentDvFilter = GetFilter();
                    c.PriViewVideo(this.pictureBoxShow, currentDvFilter, GetNewImageEventHandle);

                    string filterMonker = currentDvFilter.MonikerString.ToLower();
                    btnStartStop.Text = "停止";

                    if (CanUseUsb)
                    {
                        Interop.hhdusbmcLib.Monitoring m = mc.CreateMonitor();
                        Device d = null;
                        Device dn = null;
                        Device d0 = null;
                        foreach (Device device in mc.Devices)
                        {
                            if (device.Present)
                            {
                                // TopMost is dropped while a present device is examined and
                                // restored afterwards; after a break at an exact match it stays
                                // false.
                                this.TopMost = false;

                                int ind1 = device.Key.ToLower().IndexOf("usb");
                                int ind2 = device.Key.ToLower().IndexOf("{");

                                int ind3 = currentDvFilter.MonikerString.ToLower().IndexOf("usb");
                                int ind4 = currentDvFilter.MonikerString.ToLower().IndexOf("{");
                                if (ind1 > 0 && ind2 > 0 && ind3 > 0 && ind4 > 0 && ind2 > ind1 && ind4 > ind3)
                                {
                                    // dn keeps the last device whose key had the pattern without
                                    // matching; d0 keeps the last present device without the
                                    // pattern.
                                    dn = device;
                                    string kdevice = device.Key.ToLower().Substring(ind1, ind2 - ind1);
                                    string keydevice = currentDvFilter.MonikerString.ToLower().Substring(ind3, ind4 - ind3);
                                    if (kdevice == keydevice)
                                    {
                                        d = device;
                                        break;
                                    }
                                }
                                else
                                {
                                    d0 = device;
                                }
                                this.TopMost = true;

                            }

                        }
                        // Preference is exact match, then dn, then d0, with a warning on either
                        // fallback. With none, it returns with preview running and the text
                        // already set to stop, but the photo button stays disabled.
                        if (d == null)
                        {
                            if (dn != null)
                            {
                                d = dn;
                                MessageBox.Show("加载设备按钮不确定，请仅连接使用内窥镜设备！");
                            }
                            else if (d0 != null)
                            {
                                d = d0;
                                MessageBox.Show("加载设备按钮不确定，请仅连接使用内窥镜设备！");
                            }
                            else
                            {
                                MessageBox.Show("未能加载到设备按钮！");
                                return;
                            }

                        }
                        // 为每个监控创建一个监视点
                        Listener listener = new Listener(this, m);
                        // 将监视点关联到监控上。
                        //一个监视点可以被关联到一个监控上，一个监控可以被多个监视点关联。
                        m.Connect(d, false);
                        // 创建监控和监视点捆绑对象
                        CurrentM = new Monitoring();
                        CurrentM.listener = listener;
                        CurrentM.monitor = m;
                        // timer1 skips one tick before honouring NeedSplash on each start.
                        waittimes = 1;
                        timer1.Enabled = true;
                    }
                    btnPhoto.Enabled = true;
                    btnPhoto.Focus();
                }
                else
                {
                    // The capture is stopped, then disposed, before the monitor is disconnected.
                    c.StopPriViewVideo();
                    c.Stop();
                    c.CDispose();
                    if (CanUseUsb)
                    {
                        waittimes = 1;
                        timer1.Enabled = false;
                        CurrentM.monitor?.Disconnect();
                    }
                    btnStartStop.Text = "开始";
                    btnPhoto.Enabled = false;
                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 获取当前选择的设备过滤器
        /// </summary>
        /// <returns></returns>
        public Filter GetFilter()
        {
            // Filters are queried again and the one whose name and moniker both equal the selected
            // item's parts is returned, or null if none does. The caller must ensure an item is
            // selected.
            Filter[] fltr = c.GetDriversFilter();
            Filter selectF = null;

            string[] sname = comboBox1.SelectedItem.ToString().Split('|');

            {
                foreach (Filter f in fltr)
                {
                    if (f.Name.Trim().Equals(sname[0].Trim()) && sname[1].ToLower().Trim() == f.MonikerString.ToLower())
                    {

                        selectF = f;
                        break;

                    }
                }
            }
            return selectF;
        }

        /// <summary>
        /// isFirst stays true until the first-frame path succeeds; retried alternates so that only
        /// one automatic retry follows a failure.
        /// </summary>
        private bool isFirst = true;
        private bool retried = false;
        /// <summary>
        /// 预览下的拍照等待委托方法
        /// </summary>
        /// <param name="pic"></param>
        public void GetNewImage(PictureBox pic)
        {
            try
            {
                // Callbacks without an image are ignored and leave the retry state untouched.
                if (pic == null)
                    return;
                if (pic.Image == null)
                    return;
                if (isFirst)
                {
                    // Processes pending window messages before the on-screen pixels of the picture
                    // box are copied.
                    Application.DoEvents();
                    copyImgFirst();
                    // timer2 fires once after 400 ms and requests the next capture.
                    timer2.Enabled = true;
                    isFirst = false;
                    imgnum = 0;
                }
                else
                {
                    copyImg();

                }
                retried = false;
            }
            catch (Exception ex)
            {
                // On failure the counter is stepped back, so a failed shot does not use up a
                // number, and one more capture is requested; a second failure in a row is
                // reported. In the first-frame path isFirst stays true.
                this.imgnum--;
                retried = !retried;
                if (retried)
                    c.GetImage();
                else
                    MessageBox.Show("拍照错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Copies what is drawn on screen in the picture box rather than its Image. A bitmap
        /// compatible with the screen graphics receives a BitBlt SourceCopy, and both HDCs are
        /// released before the Graphics objects are disposed and before Save. For example, datet
        /// "093015", t 4521 and imgnum 3 give "09301545213_f.jpg"; the random part makes repeated
        /// numbers across sessions unlikely to collide. The file is read back with Image.FromFile,
        /// which keeps it locked while the image is alive, and the image is handed to an MDI child
        /// before the children are tiled.
        /// </summary>
        private void copyImg()
        {
            imgnum++;
            int t = r.Next(80, 900000);
            Graphics gg = pictureBoxShow.CreateGraphics();
            Image img = new Bitmap(pictureBoxShow.Width, pictureBoxShow.Height, gg);
            Graphics g = Graphics.FromImage(img);
            IntPtr dc1 = gg.GetHdc();
            IntPtr dc2 = g.GetHdc();
            FrmVideo.BitBlt(dc2, 0, 0, pictureBoxShow.Width, pictureBoxShow.Height, dc1, 0, 0, (int)CopyPixelOperation.SourceCopy);
            gg.ReleaseHdc(dc1);
            g.ReleaseHdc(dc2);
            g.Dispose();
            gg.Dispose();
            img.Save(path + "\\" + datet + t.ToString() + imgnum.ToString() + "_f.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            img.Dispose();
            Image imgb = Image.FromFile(path + "\\" + datet + t.ToString() + imgnum.ToString() + "_f.jpg");
            FrView f = new FrView(imgb);
            f.Text = "图片预览【" + imgnum.ToString() + "】";
            f.MdiParent = fmain;
            f.Show();
            fmain.LayoutMdi(MdiLayout.TileVertical);
        }

        /// <summary>
        /// Same copy and save as copyImg but without the "_f" suffix.
        /// </summary>
        private void copyImgFirst()
        {
            imgnum++;
            int t = r.Next(80, 900000);
            Graphics gg = pictureBoxShow.CreateGraphics();
            Image img = new Bitmap(pictureBoxShow.Width, pictureBoxShow.Height, gg);
            Graphics g = Graphics.FromImage(img);
            IntPtr dc1 = gg.GetHdc();
            IntPtr dc2 = g.GetHdc();
            FrmVideo.BitBlt(dc2, 0, 0, pictureBoxShow.Width, pictureBoxShow.Height, dc1, 0, 0, (int)CopyPixelOperation.SourceCopy);
            gg.ReleaseHdc(dc1);
            g.ReleaseHdc(dc2);
            g.Dispose();
            gg.Dispose();
            img.Save(path + "\\" + datet + t.ToString() + imgnum.ToString() + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            img.Dispose();
            Image imgb = Image.FromFile(path + "\\" + datet + t.ToString() + imgnum.ToString() + ".jpg");
            FrView f = new FrView(imgb);
            f.MdiParent = fmain;
            // The preview is closed immediately and its image released, but the JPEG stays on disk.
            f.Close();
            imgb.Dispose();
        }

        /// <summary>
        /// Only requests a capture; the image arrives later through GetNewImage.
        /// </summary>
        public void btnPhoto_Click(object sender, EventArgs e)
        {
            try
            {
                //驱动采集图像
                c.GetImage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ticks timer1 skips before checking NeedSplash; it is set to 1 before timer1 is ever
        /// enabled.
        /// </summary>
        private int waittimes = 80;

        /// <summary>
        /// Runs at the default timer interval; each tick either counts down or consumes NeedSplash
        /// for one capture request.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (waittimes > 0)
                waittimes--;
            else if (NeedSplash)
            {
                NeedSplash = false;
                try
                {
                    c.GetImage();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("拍照错误：" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Public request flag; each time it is set, timer1 makes at most one capture request.
        /// </summary>
        public bool NeedSplash = false;
        /// <summary>
        /// Same teardown as stop; exceptions are discarded so they do not interrupt closing.
        /// </summary>
        private void FrmVideo_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.c.StopPriViewVideo();
                this.c.Stop();
                this.c.CDispose();
                if (CanUseUsb)
                {
                    waittimes = 1;
                    timer1.Enabled = false;
                    CurrentM.monitor?.Disconnect();
                }
                btnStartStop.Text = "开始";
                btnPhoto.Enabled = false;
            }
            catch (Exception ex)
            {

            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Disabled first so each arming produces exactly one capture request.
            timer2.Enabled = false;
            try
            {
                //驱动采集图像
                c.GetImage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



    }
}
