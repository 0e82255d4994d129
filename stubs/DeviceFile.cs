// Stand-in support: the attached video devices, shared by the DirectX.Capture and
// Interop.hhdusbmcLib stand-ins. No camera exists here, so the devices are input: a text file,
// one device a line, "name|device path". The file is the one ENDOSCOPE_DEVICES names, else
// devices.txt beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace Stubs
{
    internal static class DeviceFile
    {
        public static List<string[]> Read()
        {
            string file = Environment.GetEnvironmentVariable("ENDOSCOPE_DEVICES");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");
            List<string[]> devices = new List<string[]>();
            foreach (string line in File.ReadAllLines(file))
            {
                int bar = line.IndexOf('|');
                if (bar > 0)
                    devices.Add(new[] { line.Substring(0, bar).Trim(), line.Substring(bar + 1).Trim() });
            }
            return devices;
        }
    }
}
