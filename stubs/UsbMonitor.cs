// Stand-in for Interop.hhdusbmcLib, the COM interop of a Windows USB monitoring control that no
// registry here serves; no USB device is attached here. Its devices are the USB devices of the
// devices file (see DeviceFile), those whose path holds "usb", all present, Key being the path.
// The devices' packets are input: each line on the program's standard input is one packet as hex
// bytes ("02 01 00 01"), handed on a background thread to the listeners of every connected
// monitor. InstallLicense always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Interop.hhdusbmcLib
{
    [Guid("a33e3a68-dedb-464c-ae0b-64952bbd5d13")]
    public interface _IUsbMonitorEvents
    {
        void OnChange();
    }

    /// <summary>What a monitor reports from its device: one packet a call.</summary>
    [Guid("c43405de-748d-4057-81f5-09e80377d69f")]
    public interface _IMonitoringEvents
    {
        void OnPacket(byte[] packet);
    }

    public interface UsbMonitor
    {
        void InstallLicense(string file);
        IEnumerable Devices { get; }
        Monitoring CreateMonitor();
    }

    public class UsbMonitorClass : EventSource, UsbMonitor
    {
        public UsbMonitorClass() : base(typeof(_IUsbMonitorEvents)) { }

        public void InstallLicense(string file)
        {
            throw new COMException("The licence was refused.");
        }

        public IEnumerable Devices
        {
            get { return Stubs.DeviceFile.Read().Where(d => d[1].ToLower().Contains("usb")).Select(d => new Device { Name = d[0], Key = d[1], Present = true }).ToArray(); }
        }

        public Monitoring CreateMonitor()
        {
            return new Monitoring();
        }
    }

    public class Device
    {
        public string Name;
        public string Key;
        public bool Present;
    }

    public class Monitoring : EventSource
    {
        private static readonly List<Monitoring> connected = new List<Monitoring>();

        static Monitoring()
        {
            new Thread(ReadInput) { IsBackground = true }.Start();
        }

        public Monitoring() : base(typeof(_IMonitoringEvents)) { }

        public void Connect(Device device, bool option)
        {
            lock (connected) connected.Add(this);
        }

        public void Disconnect()
        {
            lock (connected) connected.Remove(this);
        }

        /// <summary>Hands one packet from the device to the listeners of every connected monitor.</summary>
        public static void Receive(byte[] packet)
        {
            Monitoring[] monitors;
            lock (connected) monitors = connected.ToArray();
            foreach (Monitoring m in monitors)
                foreach (_IMonitoringEvents sink in m.Sinks)
                    sink.OnPacket(packet);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    Receive(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray());
                }
                catch (FormatException)
                {
                    Console.Error.WriteLine("Not a packet of hex bytes: " + line);
                }
            }
        }
    }

    /// <summary>A COM connection point container with one connection point, for one events interface.</summary>
    public abstract class EventSource : IConnectionPointContainer, IConnectionPoint
    {
        private readonly Type events;
        protected readonly List<object> Sinks = new List<object>();

        protected EventSource(Type events)
        {
            this.events = events;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != events.GUID)
                throw new COMException("No such connection point.", unchecked((int)0x80040200));
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            Sinks.Add(pUnkSink);
            pdwCookie = Sinks.Count;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();
        public void GetConnectionInterface(out Guid pIID) => throw new NotImplementedException();
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotImplementedException();
        public void Unadvise(int dwCookie) => throw new NotImplementedException();
        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
    }
}
