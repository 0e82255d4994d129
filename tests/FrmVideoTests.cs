/*
 * Drives the endoscope window end to end, starting it the way Main does. Each test writes a
 * devices file named by ENDOSCOPE_DEVICES and an ini file in a fresh temp folder, then opens
 * FRMainFrame. It clicks FrmVideo's buttons by control name and pumps the message loop so timers,
 * frames and packets are handled. Button packets are injected with Monitoring.Receive. Tests run
 * one at a time because they share the static iniPath, the environment variable and the photo
 * folder.
 */
using AltaVo;
using Interop.hhdusbmcLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the endoscope window does, through FrmVideo as FRMainFrame opens it, clicking the
/// buttons by their control names. Message boxes are closed by a timer and their texts kept.
/// </summary>
public class FrmVideoTests : IDisposable
{
    /// <summary>
    /// "name|path" form; its path holds "usb", so it is both a video input device and a USB device
    /// the monitor can watch.
    /// </summary>
    const string Endoscope = @"USB2.0 Endoscope|\\?\usb#vid_1908&pid_2311&mi_00#6&1f0b5c9a&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
    /// <summary>
    /// The folder FRMainFrame creates; PhotoFiles filters on this prefix so Dispose deletes
    /// whatever photos a test saved.
    /// </summary>
    static readonly string Photos = Application.StartupPath + "\\tempnkjimg\\";
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly List<string> messages = new List<string>();
    /// <summary>
    /// This timer ticks only while messages are processed, inside Pump or a message box's own modal
    /// loop, which is how it can close a box that MessageBox.Show is blocking on.
    /// </summary>
    readonly Timer closer = new Timer { Interval = 50 };
    FRMainFrame main;
    FrmVideo video;

    public FrmVideoTests()
    {
        Directory.CreateDirectory(dir);
        // Must be set before any FRMainFrame is built, because its constructor reads SelectIndex
        // from this file.
        FRMainFrame.iniPath = Path.Combine(dir, "config.ini");
        closer.Tick += (s, e) =>
        {
            // ToList copies the matching forms first, since closing one changes OpenForms; the
            // text is read by reflection from the non-public field msgbox_text.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                messages.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f));
                f.Close();
            }
        };
        closer.Start();
    }

    public void Dispose()
    {
        video?.Close();
        main?.Close();
        closer.Dispose();
        foreach (string f in PhotoFiles())
            File.Delete(f);
        // Recursive, so devices.txt and config.ini go with the folder.
        Directory.Delete(dir, true);
    }

    /// <summary>Starts as Main does, with these devices and this ini file.</summary>
    void Open(string ini, params string[] devices)
    {
        // Written before main.Show, so the device list the window builds on opening sees these
        // lines.
        File.WriteAllLines(Path.Combine(dir, "devices.txt"), devices);
        Environment.SetEnvironmentVariable("ENDOSCOPE_DEVICES", Path.Combine(dir, "devices.txt"));
        // With null no ini file exists, and the saved index reads as "".
        if (ini != null)
            File.WriteAllText(FRMainFrame.iniPath, ini);
        main = new FRMainFrame();
        main.Show();
        // Show runs OnLoad, which opens exactly one owned FrmVideo; Single fails on none or more.
        video = main.OwnedForms.OfType<FrmVideo>().Single();
        Pump(300);
    }

    static void Pump(int ms)
    {
        // Processes messages for at least ms milliseconds in 10 ms steps, long enough for several
        // 100 ms preview ticks at the waits used here.
        for (Stopwatch w = Stopwatch.StartNew(); w.ElapsedMilliseconds < ms; System.Threading.Thread.Sleep(10))
            Application.DoEvents();
    }

    /// <summary>
    /// Looks up direct children of the window only, by Name.
    /// </summary>
    T Get<T>(string name) where T : Control => (T)video.Controls[name];

    void Click(string name, int wait = 1500)
    {
        Get<Button>(name).PerformClick();
        Pump(wait);
    }

    string[] Previews() => main.MdiChildren.Select(f => f.Text).ToArray();

    static string[] PhotoFiles() =>
        Directory.GetFiles(Path.GetDirectoryName(Photos + "x")).Where(f => f.StartsWith(Photos)).ToArray();

    string SavedIndex() => new IniFile(FRMainFrame.iniPath).IniReadValue("select", "index");

    [Fact]
    public void StartListsTheEndoscopesAndRestoresTheSavedSelection()
    {
        // index=1 should select the second device, whose name starts the combo text.
        Open("[select]\nindex=1\n", Endoscope, Endoscope.Replace("USB2.0", "Second"));

        ComboBox box = Get<ComboBox>("comboBox1");
        Assert.Equal(2, box.Items.Count);
        Assert.Equal(1, box.SelectedIndex);
        Assert.StartsWith("Second Endoscope", box.Text);
    }

    [Fact]
    public void StartWithNothingSelectedAsksForAnEndoscopeAndSavesMinusOne()
    {
        Open(null, Endoscope);

        Click("btnStartStop", 300);

        Assert.Equal(new[] { "先选择内窥镜！" }, messages);
        // Starting with nothing selected still saves "-1" besides showing the message.
        Assert.Equal("-1", SavedIndex());
        Assert.Equal("开始", Get<Button>("btnStartStop").Text);
    }

    [Fact]
    public void StartPreviewsTheEndoscopeAndStopTearsItDown()
    {
        Open("[select]\nindex=0\n", Endoscope);
        PictureBox show = Get<PictureBox>("pictureBoxShow");

        // Two rounds check that starting again after a stop works.
        for (int round = 0; round < 2; round++)
        {
            Click("btnStartStop", 500);
            Image frame = show.Image;
            Pump(300);
            Assert.NotNull(frame);
            // A new image replaces the first within 300 ms while previewing; after stop the same
            // image object stays.
            Assert.NotSame(frame, show.Image);
            Assert.Equal("停止", Get<Button>("btnStartStop").Text);
            Assert.True(Get<Button>("btnPhoto").Enabled);

            Click("btnStartStop", 300);
            frame = show.Image;
            Pump(300);
            Assert.Same(frame, show.Image);
            Assert.Equal("开始", Get<Button>("btnStartStop").Text);
            Assert.False(Get<Button>("btnPhoto").Enabled);
        }
        Assert.Equal("0", SavedIndex());
        Assert.Empty(messages);
    }

    [Fact]
    public void TakePhotoSavesJpegsOfThePreviewAndShowsThemInTheMainWindow()
    {
        Open("[select]\nindex=0\n", Endoscope);
        Click("btnStartStop", 500);

        Click("btnPhoto");
        Assert.Equal(new[] { "图片预览【1】" }, Previews());
        string[] files = PhotoFiles();
        // The first photo writes two files, one ending _f.jpg; the second click adds only one
        // more, three in all.
        Assert.Equal(2, files.Length);
        Assert.Single(files, f => f.EndsWith("_f.jpg"));

        Click("btnPhoto");
        Assert.Equal(new[] { "图片预览【1】", "图片预览【2】" }, Previews().OrderBy(t => t));
        Assert.Equal(3, PhotoFiles().Length);
        using (Bitmap photo = new Bitmap(files.First(f => f.EndsWith("_f.jpg"))))
        {
            // A pixel 20 from the bottom-right lies away from the drawn text, so it should be the
            // background colour; a summed channel difference under 30 allows for JPEG loss.
            Color c = photo.GetPixel(photo.Width - 20, photo.Height - 20);
            Assert.True(Math.Abs(c.R - Color.SteelBlue.R) + Math.Abs(c.G - Color.SteelBlue.G) + Math.Abs(c.B - Color.SteelBlue.B) < 30, c.ToString());
        }
        Assert.Empty(messages);
    }

    [Fact]
    public void ClosingTheWindowTearsTheCaptureDown()
    {
        Open("[select]\nindex=0\n", Endoscope);
        Click("btnStartStop", 500);
        PictureBox show = Get<PictureBox>("pictureBoxShow");

        video.Close();
        Image frame = show.Image;
        Pump(300);

        // After Close the preview no longer changes, so capture has stopped.
        Assert.Same(frame, show.Image);
        Assert.Empty(messages);
    }

    [Fact]
    public void TheEndoscopeButtonTakesAPhotoOnlyWhenPressedWhileStarted()
    {
        Open("[select]\nindex=0\n", Endoscope);
        Click("btnStartStop", 500);

        Monitoring.Receive(new byte[] { 2, 1, 0, 1 });
        Pump(1500);
        Assert.Single(Previews());

        // A release and a packet of another status type must not take a photo, nor may a press
        // after stop.
        Monitoring.Receive(new byte[] { 2, 1, 0, 0 });
        Monitoring.Receive(new byte[] { 1, 1, 0, 1 });
        Pump(700);
        Assert.Single(Previews());

        Click("btnStartStop", 300);
        Monitoring.Receive(new byte[] { 2, 1, 0, 1 });
        Pump(700);
        Assert.Single(Previews());
        Assert.Empty(messages);
    }

    [Fact]
    public void ACameraWithoutAUsbPathFallsBackToAPresentDevice()
    {
        Open("[select]\nindex=0\n", @"USB Camera|USB\VID_1908&PID_2311\6&1F0B5C9A&0&0000");
        Click("btnStartStop", 500);

        Monitoring.Receive(new byte[] { 2, 1, 0, 1 });
        Pump(1500);

        Assert.Equal(new[] { "加载设备按钮不确定，请仅连接使用内窥镜设备！" }, messages);
        Assert.Single(Previews());
    }

    [Fact]
    public void ACameraThatIsNoUsbDevicePreviewsWithoutTheButtonAndStops()
    {
        // A root-enumerated path with no "usb": one message, and start and stop still work.
        Open("[select]\nindex=0\n", @"Virtual Camera|\\?\root#image#0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global");
        Click("btnStartStop", 500);
        Click("btnStartStop", 300);

        Assert.Equal(new[] { "未能加载到设备按钮！" }, messages);
        Assert.Equal("开始", Get<Button>("btnStartStop").Text);
    }

    [Fact]
    public void ALicenceFileIsRefusedAndLeavesOnlyTheOnScreenButton()
    {
        // An empty BRIVAVEX.dll beside the program is expected to bring one message starting with
        // 不能使用设备按钮, after which packets take no photo but btnPhoto still does.
        string licence = Path.Combine(Application.StartupPath, "BRIVAVEX.dll");
        File.WriteAllText(licence, "");
        try
        {
            Open("[select]\nindex=0\n", Endoscope);
            // The window must leave the file in place.
            Assert.True(File.Exists(licence));
        }
        finally
        {
            File.Delete(licence);
        }
        Assert.Single(messages, m => m.StartsWith("不能使用设备按钮"));
        Click("btnStartStop", 500);

        Monitoring.Receive(new byte[] { 2, 1, 0, 1 });
        Pump(700);
        Assert.Empty(Previews());

        Click("btnPhoto");
        Assert.Single(Previews());
    }

    [Fact]
    public void IniFileWritesIntoItsSectionAndReadsMissingKeysAsEmpty()
    {
        string path = Path.Combine(dir, "t.ini");
        // index under [other] must stay 7 while select/index is added after name=a inside
        // [select].
        File.WriteAllText(path, "[other]\nindex=7\n\n[select]\nname=a\n");
        IniFile ini = new IniFile(path);

        ini.IniWriteValue("select", "index", "2");
        ini.IniWriteValue("select", "index", "3");
        ini.IniWriteValue("new", "key", "v");

        Assert.Equal("3", ini.IniReadValue("select", "index"));
        Assert.Equal("7", ini.IniReadValue("other", "index"));
        Assert.Equal("a", ini.IniReadValue("select", "name"));
        Assert.Equal("v", ini.IniReadValue("new", "key"));
        Assert.Equal("", ini.IniReadValue("select", "missing"));
        Assert.Equal("", new IniFile(Path.Combine(dir, "none.ini")).IniReadValue("select", "index"));
    }
}
