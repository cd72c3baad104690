using System;
using System.Linq;
using System.Threading;
using Ot2020.Sdk.Net;

namespace Devices
{
    /// <summary>
    /// The device libraries' example: one short section per library, each through its public API.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Ot2020Sdk();
        }

        private static string Hex(byte[] bytes, int count = 16)
        {
            return BitConverter.ToString(bytes.Take(count).ToArray()) + (bytes.Length > count ? "-..." : "");
        }

        private static void Ot2020Sdk()
        {
            Console.WriteLine("== Ot2020.Sdk.Net");
            const byte camera = 1;
            foreach (var description in DeviceManager.Enumerate())
            {
                Console.WriteLine("device {0}, serial number {1}", description.Path, description.Sn);
                using (var device = DeviceManager.Create(description))
                {
                    var firmware = device.GetFirmwareVersion(0);
                    Console.WriteLine("firmware {0} {1}.{2}.{3}.{4}, {5} components", firmware.Type, firmware.Major, firmware.Minor, firmware.Build, firmware.Revision, device.GetComponentCount(0));

                    var information = device.GetImageInformation(camera);
                    var image = device.GetImage(camera, (uint)(information.BytesPerPixel * information.Width * information.Height));
                    Console.WriteLine("image {0}x{1}, {2} bytes, brightest {3} at {4}", information.Width, information.Height, image.Length, image.Max(), Array.IndexOf(image, image.Max()));

                    var id = device.GetDataPartitionIdImageCalibrating(camera);
                    var written = Enumerable.Range(0, 150).Select(i => (byte)i).ToArray();
                    device.WriteDataPartition(camera, id, written);
                    var read = device.ReadDataPartition(camera, id);
                    Console.WriteLine("partition {0}: wrote {1} bytes, read {2} bytes back, same: {3}", id, written.Length, read.Length, written.SequenceEqual(read.Take(written.Length)));

                    var frames = 0;
                    using (var received = new ManualResetEvent(false))
                    using (device.CreateReceiving(null, buffer =>
                        {
                            if (Interlocked.Increment(ref frames) <= 2)
                            {
                                Console.WriteLine("raw frame {0}: {1} bytes, {2}", frames, buffer.Length, Hex(buffer));
                            }
                            if (frames == 2)
                            {
                                received.Set();
                            }
                        }))
                    {
                        device.SetPollingDataReport(camera);
                        received.WaitOne(5000);
                        device.SetPollingDataNotReport(camera);
                    }
                }
                Console.WriteLine("closed");
            }
        }
    }
}
