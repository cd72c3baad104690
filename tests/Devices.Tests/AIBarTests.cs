/*
 * Checks that an AIBarDevice session hands over the one arriving bar through the
 * AIBarDeviceArrival event, describes it by path, tag and size, and decodes its touch input. Each
 * test opens a session with Start and ends it with AIBarDevice.Cleanup in a finally block, because
 * a second Initialize fails while a session is open. The two DllImport entry points push raw
 * reports into the bar and unplug it, so the tests can drive input from outside the library. The
 * collection attribute keeps these tests from running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Gardenor.AIBar;
using Xunit;

namespace Devices.Tests
{
    /// <summary>
    /// J1 and J2 through AIBarDevice on the AIBar stand-in (stubs/aibar), which plugs one bar.
    /// </summary>
    [Collection("AIBar session")]
    public class AIBarTests
    {
        /// <summary>
        /// Feeds a raw report of the given length to the bar behind the handle and returns whether
        /// it was taken; it returns false once the bar is unplugged.
        /// </summary>
        [DllImport("AIBarAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool StandInAIBarSendReport(IntPtr handle, byte[] data, int length);

        /// <summary>
        /// Unplugs the bar; the second test shows that DeviceRemoved on the matching AIBarDevice
        /// has already run when this returns.
        /// </summary>
        [DllImport("AIBarAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool StandInAIBarUnplug(IntPtr handle);

        /// <summary>
        /// Opens a session and returns the bar that arrives within 5 s; the handler is detached in
        /// finally, so later sessions never write into this closure.
        /// </summary>
        private static AIBarDevice Start()
        {
            AIBarDevice arrived = null;
            var arrival = new ManualResetEventSlim();
            // The handler is attached before Initialize, so an arrival raised during
            // initialisation is not missed.
            AIBarDevice.SkizzeHidDeviceArrivalEventHandler handler = device => { arrived = device; arrival.Set(); };
            AIBarDevice.AIBarDeviceArrival += handler;
            try
            {
                Assert.True(AIBarDevice.Initialize(ApplicationType.Window));
                Assert.True(arrival.Wait(5000));
                return arrived;
            }
            finally
            {
                AIBarDevice.AIBarDeviceArrival -= handler;
            }
        }

        /// <summary>
        /// Builds a zero-filled report whose first byte is the report ID; for example, Report(0x77,
        /// 25) gives 25 bytes starting with 0x77.
        /// </summary>
        private static byte[] Report(byte reportId, int length)
        {
            var report = new byte[length];
            report[0] = reportId;
            return report;
        }

        [Fact]
        public void SessionHandsTheArrivingBarWithItsPathTagAndSize()
        {
            var device = Start();
            try
            {
                Assert.NotEqual(IntPtr.Zero, device.NativeHandle);
                Assert.EndsWith("#aibar-sim-0", device.NativeHidDevicePath);
                Assert.Equal(device.NativeHidDevicePath, device.ToString());
                // The expected tag folds the path into one byte: each step rotates the running
                // value left by one bit within 8 bits and xors in the character, so 0x81 becomes
                // 0x03 before the xor.
                var tag = device.NativeHidDevicePath.Aggregate(0, (value, c) => ((value << 1 | value >> 7) ^ c) & 0xFF);
                Assert.Equal(tag, device.GetTag());
                ushort width = 0, height = 0;
                Assert.True(device.GetWidth(ref width));
                Assert.True(device.GetHeight(ref height));
                // GetWidth and GetHeight fill their ref parameters and return success; this bar is
                // 4096 by 256.
                Assert.Equal(new[] { 4096, 256 }, new[] { (int)width, height });
                // Turning touch simulation on and then off must not throw while the session is
                // open.
                device.SmulateTouchScreen(true);
                device.SmulateTouchScreen(false);
                // A second Initialize fails while this session is open, even with another
                // application type.
                Assert.False(AIBarDevice.Initialize(ApplicationType.Service));
            }
            finally
            {
                AIBarDevice.Cleanup();
            }
            // After Cleanup the device object still exists, but its native calls throw
            // ExternalException.
            Assert.Throws<ExternalException>(() => device.GetTag());
            Assert.Throws<ExternalException>(() => device.SmulateTouchScreen(true));
        }

        [Fact]
        public void TouchReportsAreDecodedOthersDroppedAndRemovalReleasesTheCallbacks()
        {
            var device = Start();
            // A full collection with finalizers runs before subscribing, so the report callbacks
            // must survive a GC for any packets to arrive.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try
            {
                var packets = new List<HidReportHhCustom0Packet>();
                var three = new ManualResetEventSlim();
                // The list is shared with the test thread, so both sides lock it; the event is set
                // when the third 0x0A packet arrives.
                device.DataReceived += (sender, args) =>
                {
                    lock (packets)
                    {
                        packets.Add(args.TouchPacket);
                        if (packets.Count(p => p.ReportId == 0x0A) == 3) three.Set();
                    }
                };
                // The bar sends 0x0A reports on its own after arrival; the test waits for three.
                Assert.True(three.Wait(5000));
                List<HidReportHhCustom0Packet> moving;
                lock (packets) moving = packets.Where(p => p.ReportId == 0x0A).Take(3).ToList();
                // Each of these frames carries two touches, and the first touch's X differs across
                // the three.
                Assert.All(moving, p => Assert.Equal(0x44, p.TouchFrame.FrameStatus));
                Assert.All(moving, p => Assert.Equal(2, p.TouchFrame.Touch.Length));
                Assert.Equal(3, moving.Select(p => p.TouchFrame.Touch[0].X).Distinct().Count());

                // A 25-byte 0x77 report is dropped and a 26-byte 0x78 report is delivered; the
                // list is checked straight after the sends, so delivery has already happened by
                // the time each send returns.
                Assert.True(StandInAIBarSendReport(device.NativeHandle, Report(0x77, 25), 25));
                Assert.True(StandInAIBarSendReport(device.NativeHandle, Report(0x78, 26), 26));
                lock (packets)
                {
                    Assert.DoesNotContain(packets, p => p.ReportId == 0x77);
                    Assert.Contains(packets, p => p.ReportId == 0x78);
                }

                // The DeviceRemoved handler sends one more report during removal; it must succeed
                // and be decoded, which shows the callbacks stay registered until the handler has
                // run.
                var stillRegistered = false;
                device.DeviceRemoved += (sender, args) => stillRegistered = StandInAIBarSendReport(device.NativeHandle, Report(0x79, 26), 26);
                Assert.True(StandInAIBarUnplug(device.NativeHandle));
                Assert.True(stillRegistered);
                // Once the bar is unplugged, any send to its handle fails.
                Assert.False(StandInAIBarSendReport(device.NativeHandle, Report(0x7A, 26), 26));
                lock (packets) Assert.Contains(packets, p => p.ReportId == 0x79);
            }
            finally
            {
                AIBarDevice.Cleanup();
            }
        }
    }
}
