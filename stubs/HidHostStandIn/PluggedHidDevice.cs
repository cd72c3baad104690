// Stand-in helper for the Windows HID host (stubs/winhid/winhid.c): plugs the Ot2020 HID device
// in. Mono only wraps file handles it opened itself, so for every read/write CreateFile of the
// device the native stand-in calls back here to open a FIFO with FileAccess.ReadWrite, returns
// its fd as the handle and writes the device's input reports into it. Tests and examples create
// this first, as plugging the device in; nothing in AIBarDeviceManager calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace HidHostStandIn
{
    public sealed class PluggedHidDevice : IDisposable
    {
        private delegate int OpenFifoCallback();

        [DllImport("libc", SetLastError = true)]
        private static extern int mkfifo(string path, uint mode);

        [DllImport("WindowsHidHost")]
        private static extern void StandInHidPlug(OpenFifoCallback openFifo);

        [DllImport("WindowsHidHost")]
        private static extern void StandInHidSendInputReport(byte[] report);

        [DllImport("WindowsHidHost")]
        private static extern void StandInHidUnplug();

        /// <summary>
        /// Never closed: once its handle is closed a FIFO's fd refers to /dev/null, and keeping it
        /// open keeps its number from being reused under a reader that is still going.
        /// </summary>
        private static readonly List<FileStream> fifos = new List<FileStream>();

        private readonly OpenFifoCallback openFifo;

        public PluggedHidDevice()
        {
            openFifo = OpenFifo;
            StandInHidPlug(openFifo);
        }

        private static int OpenFifo()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".hid");
            if (mkfifo(path, 0x180) != 0)
            {
                return -1;
            }
            try
            {
                var fifo = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 64);
                lock (fifos)
                {
                    fifos.Add(fifo);
                }
                return fifo.SafeFileHandle.DangerousGetHandle().ToInt32();
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The device sends this 64-byte input report as it is, on every open handle.
        /// </summary>
        public void WriteInputReport(byte[] report)
        {
            StandInHidSendInputReport(report);
        }

        public void Dispose()
        {
            StandInHidUnplug();
            GC.KeepAlive(openFifo);
        }
    }
}
