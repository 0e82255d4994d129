// Stand-in for the DirectX.Capture library, a DirectShow wrapper that no registry here serves.
// The camera is a device that doesn't exist here: Capture draws its own plain frames (the device's
// name, a frame number and the time) into the preview window on a WinForms timer. Only the members
// that CaptureVideo.CaptureClass calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DirectX.Capture
{
    /// <summary>A DirectShow device: its friendly name and moniker.</summary>
    public class Filter
    {
        public string Name;
        public string MonikerString;
    }

    /// <summary>The devices on this machine, read from the devices file.</summary>
    public class Filters
    {
        public readonly List<Filter> VideoInputDevices = new List<Filter>();

        public Filters()
        {
            foreach (string[] d in Stubs.DeviceFile.Read())
                VideoInputDevices.Add(new Filter { Name = d[0], MonikerString = "@device:pnp:" + d[1] });
        }
    }

    /// <summary>One video device, previewed in a window, with single frames on request.</summary>
    public class Capture : IDisposable
    {
        public delegate void FrameCapHandler(PictureBox Frame);

        /// <summary>Raised on the UI thread with the next frame after CaptureFrame.</summary>
        public event FrameCapHandler FrameCaptureComplete;

        private readonly Filter videoDevice;
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly PictureBox frame = new PictureBox();
        private PictureBox previewWindow;
        private int frameNumber;
        private bool wantFrame;

        public Capture(Filter videoDevice, Filter audioDevice)
        {
            this.videoDevice = videoDevice;
            timer.Tick += (s, e) => NextFrame();
        }

        /// <summary>Setting a window starts the preview in it; null stops it.</summary>
        public PictureBox PreviewWindow
        {
            set { previewWindow = value; timer.Enabled = value != null; }
        }

        public void CaptureFrame()
        {
            wantFrame = true;
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Dispose()
        {
            timer.Dispose();
            frame.Dispose();
        }

        private void NextFrame()
        {
            Bitmap bmp = new Bitmap(previewWindow.Width, previewWindow.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.SteelBlue);
                g.DrawString(videoDevice.Name + "\n#" + (++frameNumber) + "\n" + DateTime.Now.ToString("HH:mm:ss.f"),
                    SystemFonts.DefaultFont, Brushes.White, 10, 10);
            }
            Image old = previewWindow.Image;
            previewWindow.Image = bmp;
            frame.Image = bmp;
            old?.Dispose();
            if (wantFrame)
            {
                wantFrame = false;
                FrameCaptureComplete?.Invoke(frame);
            }
        }
    }
}
