/*
 * Subscribes itself to a Monitoring object's _IMonitoringEvents connection point in its
 * constructor. For each reported packet that is a video-streaming button press, it sets the
 * window's NeedSplash flag. Byte 1, the originator, is not checked, and packets shorter than four
 * bytes are ignored.
 */
using Interop.hhdusbmcLib;
using System;
using System.Runtime.InteropServices.ComTypes;
namespace AltaVo
{
    /// <summary>
    /// 监视点：接收监控上报的设备数据包，设备按钮按下时让窗口拍照。
    /// </summary>
    public class Listener : _IMonitoringEvents
    {
        private FrmVideo frm = null;

        public Listener(FrmVideo frm, Interop.hhdusbmcLib.Monitoring m)
        {
            this.frm = frm;
            Guid g = typeof(_IMonitoringEvents).GUID;
            IConnectionPoint cp;
            ((IConnectionPointContainer)m).FindConnectionPoint(ref g, out cp);
            cp.Advise(this, out int i);
        }

        /// <summary>
        /// UVC 状态包：bStatusType 2 (VideoStreaming)，bOriginator，bEvent 0 (按钮)，bValue 1 按下 / 0 松开。
        /// </summary>
        public void OnPacket(byte[] packet)
        {
            // "02 01 00 01" sets the flag; a release "02 01 00 00" or another status type "01 01
            // 00 01" does not.
            if (packet.Length >= 4 && packet[0] == 2 && packet[2] == 0 && packet[3] == 1)
                frm.NeedSplash = true;
        }
    }
}
