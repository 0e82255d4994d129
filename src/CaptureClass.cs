/*
 * Wraps one DirectX.Capture Capture object: it lists the video input devices, previews a chosen
 * device in a PictureBox, and asks for single frames. Captured frames come back through the
 * handler that is passed when the preview starts. The capture field is shared by every method, so
 * PriViewVideo must run first: GetImage, StopPriViewVideo, Stop and CDispose all use the field
 * without a null check, and CDispose sets it back to null.
 */
using DirectX.Capture;
using System.Windows.Forms;
namespace CaptureVideo
{
    /// <summary>
    /// 摄像头采集：列出视频设备，在 PictureBox 中预览，按需采集单帧。
    /// </summary>
    public class CaptureClass
    {
        private Capture capture = null;

        /// <summary>
        /// 获取视频输入设备
        /// </summary>
        public Filter[] GetDriversFilter()
        {
            return new Filters().VideoInputDevices.ToArray();
        }

        /// <summary>
        /// 在 pic 中预览设备，每次采集的帧交给 frameCap
        /// </summary>
        public void PriViewVideo(PictureBox pic, Filter videoDevice, Capture.FrameCapHandler frameCap)
        {
            capture = new Capture(videoDevice, null);
            // CaptureFrame only requests a frame, and the frame reaches frameCap later through
            // this event.
            capture.FrameCaptureComplete += frameCap;
            capture.PreviewWindow = pic;
        }

        /// <summary>
        /// 采集一帧
        /// </summary>
        public void GetImage()
        {
            capture.CaptureFrame();
        }

        public void StopPriViewVideo()
        {
            capture.PreviewWindow = null;
        }

        public void Stop()
        {
            capture.Stop();
        }

        public void CDispose()
        {
            capture.Dispose();
            capture = null;
        }
    }
}
