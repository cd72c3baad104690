using System;
using System.Linq;
using System.Threading;
using AIBarDeviceManager;
using Gardenor.AIBar;
using HidHostStandIn;
using Ot2020.LocalService.Net;
using Ot2020.Sdk.Net;
using Ot2020.ServiceFeature.Net.Types;
using Feature = Ot2020.ServiceFeature.Net.ServiceFeature;

namespace Devices
{
    /// <summary>
    /// The device libraries' example: one short section per library, each through its public API.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            AIBar();
            HidDevices();
            Ot2020Sdk();
            LocalService();
            ServiceFeature();
        }

        private static string Hex(byte[] bytes, int count = 16)
        {
            return BitConverter.ToString(bytes.Take(count).ToArray()) + (bytes.Length > count ? "-..." : "");
        }

        private static void AIBar()
        {
            Console.WriteLine("== Gardenor.AIBar");
            using (var arrived = new ManualResetEvent(false))
            {
                AIBarDevice bar = null;
                AIBarDevice.AIBarDeviceArrival += device => { bar = device; arrived.Set(); };
                AIBarDevice.Initialize(ApplicationType.Window);
                if (arrived.WaitOne(5000))
                {
                    ushort width = 0, height = 0;
                    bar.GetWidth(ref width);
                    bar.GetHeight(ref height);
                    Console.WriteLine("bar {0}, tag {1}, {2}x{3}", bar.NativeHidDevicePath, bar.GetTag(), width, height);
                    bar.SmulateTouchScreen(true);
                    Console.WriteLine("touch-screen simulation on");
                    var points = 0;
                    using (var enough = new ManualResetEvent(false))
                    {
                        bar.DataReceived += (sender, args) =>
                        {
                            var touch = args.TouchPacket.TouchFrame.Touch[0];
                            if (Interlocked.Increment(ref points) <= 3)
                            {
                                Console.WriteLine("touch status 0x{0:X2} at ({1}, {2})", touch.Status, touch.X, touch.Y);
                            }
                            else
                            {
                                enough.Set();
                            }
                        };
                        enough.WaitOne(5000);
                    }
                }
                AIBarDevice.Cleanup();
                Console.WriteLine("cleaned up");
            }
        }

        private static void HidDevices()
        {
            Console.WriteLine("== AIBarDeviceManager");
            // The stand-in's part: plugging the Ot2020 HID device into the stand-in HID host.
            using (new PluggedHidDevice())
            {
                foreach (var path in HidDevice.FindHidDevices(0xFF00, 0x01, 0x2A60, 0x2020))
                {
                    Console.WriteLine("HID device {0}", path);
                    using (var device = HidDevice.CreateByPathname(path, false))
                    using (var received = new ManualResetEvent(false))
                    {
                        device.GetFirmwareVersion(1, out var firmware);
                        Console.WriteLine("firmware {0} {1}.{2}.{3}.{4}", firmware.Type, firmware.Major, firmware.Minor, firmware.Build, firmware.Revision);

                        device.GetDataPartitionIdTouchScreenLayout(0, out var id);
                        var written = Enumerable.Range(0, 100).Select(i => (byte)(255 - i)).ToArray();
                        device.WriteDataPartition(0, id, written);
                        device.ReadDataPartition(0, id, out var read);
                        Console.WriteLine("partition {0}: wrote {1} bytes, read {2} bytes back, same: {3}", id, written.Length, read.Length, written.SequenceEqual(read.Take(written.Length)));

                        var reports = 0;
                        device.InputReportReceived += (sender, e) =>
                        {
                            if (Interlocked.Increment(ref reports) == 1)
                            {
                                Console.WriteLine("input report: {0} bytes, {1}", e.InputReportData.Length, Hex(e.InputReportData));
                                received.Set();
                            }
                        };
                        device.SetPollingDataReport(1);
                        received.WaitOne(5000);
                        device.SetPollingDataNotReport(1);
                    }
                }
            }
            Console.WriteLine("disposed");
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

        private static void LocalService()
        {
            Console.WriteLine("== Ot2020.LocalService.Net");
            // A 32x8 image per camera with a bright spot, the first camera's one column further.
            Func<int, byte[]> image = x => Enumerable.Range(0, 32 * 8).Select(i => (byte)(i % 32 == x && i / 32 == 4 ? 240 : 10)).ToArray();
            using (var processor = new ImageProcessor(32, 8, new byte[] { 128 }))
            using (var fitter = new CameraFitter(new byte[16], new[] { new byte[] { 1, 0 }, new byte[] { 0, 0 } }))
            using (var collection = new SourceCollection(SourceCollection.FitType.Straight, 2))
            {
                var results = new[] { processor.Process(image(12)), processor.Process(image(11)) };
                Console.WriteLine("image processor result {0}", Hex(results[0]));
                var point = fitter.Precalculate(results);
                Console.WriteLine("precalculated point ({0}, {1})", point.X, point.Y);
                collection.AddItem(results);
                var layout = fitter.Fit(new[] { collection.GetHandle() },
                    percentage => Console.WriteLine("fit {0}%", percentage),
                    preview => Console.WriteLine("preview group {0}: ({1}, {2})", preview.Key, preview.Value.X, preview.Value.Y));
                Console.WriteLine("fitted layout {0}", Hex(layout));
            }
        }

        private static void ServiceFeature()
        {
            Console.WriteLine("== Ot2020.ServiceFeature.Net");
            var layout = Feature.TouchScreenLayoutCreate(new Rectangle(0, 300, 0, 500), new Rectangle(10, 290, 10, 490),
                new[] { new CameraAttitude(0, 0, 0.125f), new CameraAttitude(500, 0, 0.375f) }, LengthUnit.Millimeter);
            Console.WriteLine("touch-screen layout {0} bytes: {1}", layout.Length, Hex(layout));
            var calibrating = Feature.ImageCalibratingCreate(new[] { new CalibratingSource(0, 0.1f, 0.2f), new CalibratingSource(1, 0.3f, 0.4f) });
            Console.WriteLine("image calibrating {0} bytes: {1}", calibrating.Length, Hex(calibrating));
            using (var parameter = new Feature.ImageProcessorParameter(128, 32))
            {
                parameter.SetFocus(0, 8, 16);
                parameter.SetExposure(500);
                parameter.SetVerticalOffset(-3);
                Console.WriteLine("image processor parameter: {0}", Hex(parameter.Dump()));
            }
        }
    }
}
