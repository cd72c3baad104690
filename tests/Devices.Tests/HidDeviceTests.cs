/*
 * Drives HidDevice: finding devices by usage page, usage, vendor and product ID, opening them by
 * path, feature-report commands, data partitions, and reassembly of 64-byte input reports. Each
 * test plugs the device with a PluggedHidDevice in a using block, so the device is present only
 * inside that scope, and Open requires exactly one matching path. The collection attribute runs
 * these tests one at a time with the Ot2020 tests, which share the same device with its settings
 * and partitions. The serial number and the light source are set back after a test changes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AIBarDeviceManager;
using HidHostStandIn;
using Xunit;

namespace Devices.Tests
{
    /// <summary>
    /// J3 and J5-J7 through AIBarDeviceManager on the Windows HID host stand-in (stubs/winhid),
    /// whose Ot2020 HID device answers from the same simulated device as the Ot2020 tests.
    /// </summary>
    [Collection("Ot2020 device")]
    public class HidDeviceTests
    {
        /// <summary>
        /// The usage page, usage and IDs of the device under test; its path contains them in lower
        /// case as vid_2a60&amp;pid_2020.
        /// </summary>
        private const int UsagePage = 0xFF00, Usage = 0x01, VendorId = 0x2A60, ProductId = 0x2020;
        /// <summary>
        /// Component numbers, passed as the first argument of every command.
        /// </summary>
        private const byte Root = 0, Camera = 1, Sound = 2;

        /// <summary>
        /// Assert.Single fails unless exactly one path matches.
        /// </summary>
        private static HidDevice Open()
        {
            return HidDevice.CreateByPathname(Assert.Single(HidDevice.FindHidDevices(UsagePage, Usage, VendorId, ProductId)), false);
        }

        [Fact]
        public void FindsOnlyThePluggedMatchingDeviceAndReadsItsCapabilities()
        {
            // Before plugging, nothing matches, while an unrelated 0x01/0x02 device is present and
            // is found by its own IDs.
            Assert.Empty(HidDevice.FindHidDevices(UsagePage, Usage, VendorId, ProductId));
            var mouse = Assert.Single(HidDevice.FindHidDevices(0x01, 0x02, 0x1234, 0x5678));
            using (new PluggedHidDevice())
            {
                var path = Assert.Single(HidDevice.FindHidDevices(UsagePage, Usage, VendorId, ProductId));
                Assert.Contains("vid_2a60&pid_2020", path);
                // All four values must match; a product ID one off finds nothing.
                Assert.Empty(HidDevice.FindHidDevices(UsagePage, Usage, VendorId, 0x2021));
                using (var device = HidDevice.CreateByPathname(path, true))
                {
                    // Both report lengths are 64 bytes, the size of the blocks that Block builds.
                    Assert.Equal(64, device.FeatureReportLength);
                    Assert.Equal(64, device.InputReportLength);
                    // While a handle opened with true is held, a second open of the same path with
                    // false returns null.
                    Assert.Null(HidDevice.CreateByPathname(path, false));
                }
                // Opening another device's path or an unknown path returns null instead of
                // throwing.
                Assert.Null(HidDevice.CreateByPathname(mouse, false));
                Assert.Null(HidDevice.CreateByPathname(@"\\?\hid#vid_0000&pid_0000#none", false));
            }
        }

        [Fact]
        public void CommandsAreAnsweredOverFeatureReports()
        {
            using (new PluggedHidDevice())
            using (var device = Open())
            {
                // Each command returns a bool for success and gives its value through an out
                // parameter.
                Assert.True(device.GetFirmwareVersion(Camera, out var firmware));
                Assert.Equal('C', firmware.Type);
                Assert.Equal(301, firmware.Build);

                // Every camera setting survives a round trip of Set then Get, including a negative
                // vertical offset.
                Assert.True(device.SetExposure(Camera, 0x0345));
                Assert.True(device.GetExposure(Camera, out var exposure));
                Assert.Equal(0x0345, exposure);
                Assert.True(device.SetVerticalOffset(Camera, -7));
                Assert.True(device.GetVerticalOffset(Camera, out var offset));
                Assert.Equal(-7, offset);
                Assert.True(device.SetLightSourceEnabled(Camera, false));
                Assert.True(device.GetLightSourceEnabled(Camera, out var light));
                Assert.False(light);
                Assert.True(device.SetLightSourceEnabled(Camera, true));
                Assert.True(device.SetDiagnosis(Camera, true));
                Assert.True(device.GetDiagnosis(Camera, out var diagnosis));
                Assert.True(diagnosis);
                Assert.True(device.SetCameraWorkingMode(Camera, 0));

                // The serial number read with length 8 is written back at the end; a read with
                // length 3 returns exactly the three bytes just set.
                Assert.True(device.GetSerialNumber(Sound, 8, out var serial));
                Assert.True(device.SetSerialNumber(Sound, new byte[] { 9, 8, 7 }));
                Assert.True(device.GetSerialNumber(Sound, 3, out var changed));
                Assert.Equal(new byte[] { 9, 8, 7 }, changed);
                Assert.True(device.SetSerialNumber(Sound, serial));

                // The camera reports the same tag as the root; the root lists the camera and the
                // sound receiver as its polling components.
                Assert.True(device.GetDeviceTag(Camera, out var tag));
                Assert.True(device.GetDeviceTag(Root, out var rootTag));
                Assert.Equal(rootTag, tag);
                Assert.True(device.GetPollingDataInformation(Camera, out var polling));
                Assert.Equal(PollingDataType.Image, polling.Type);
                Assert.Equal(4096u, polling.Size);
                Assert.True(device.GetPollingComponents(Root, out var components));
                Assert.Equal(new byte[] { Camera, Sound }, components);
                Assert.True(device.SetPollingComponentsStatus(Sound, 0x21));
                Assert.True(device.GetPollingComponentsStatus(Sound, out var status));
                Assert.Equal(0x21, status);
                Assert.True(device.GetSoundWaveInformation(Sound, out var sound));
                Assert.Equal(new[] { 2u, 128u, 0u, 4095u }, new[] { sound.BytesPerSample, sound.SamplesPerFrame, sound.MinValue, sound.MaxValue });
                Assert.Equal(ByteOrder.LittleEndian, sound.ByteOrder);

                // The partition IDs are 2 for image calibrating, 3 for the processor parameter, 1
                // for the touch layout and 4 for the sound parameter, the same values the Ot2020
                // tests find.
                Assert.True(device.GetDataPartitionIdImageCalibrating(Camera, out var calibrating));
                Assert.True(device.GetDataPartitionIdImageProcessorParameter(Camera, out var parameterId));
                Assert.True(device.GetDataPartitionIdTouchScreenLayout(Root, out var layout));
                Assert.True(device.GetDataPartitionIdSoundWaveProcessorParameter(Sound, out var soundId));
                Assert.Equal(new byte[] { 2, 3, 1, 4 }, new[] { calibrating, parameterId, layout, soundId });

                // The 32-byte parameter block is built in swap and saved to partition 3; its saved
                // bytes begin with 'IP', the 16-bit values 128 and 32, and then the exposure
                // 0x0345 in little-endian order.
                Assert.True(device.GetImageProcessorParameterSize(Camera, out var size));
                Assert.Equal(32, size);
                Assert.True(device.CreateImageProcessorParameterToSwap(Camera));
                Assert.True(device.SwapSave(Camera, parameterId, size));
                Assert.True(device.ReadDataPartition(Camera, parameterId, out var saved));
                Assert.Equal(new byte[] { (byte)'I', (byte)'P', 128, 0, 32, 0, 0x45, 0x03, 0xF9 }, saved.Take(9));
                Assert.True(device.SwapLoad(Camera, parameterId, size));

                // refused by the device
                Assert.False(device.SetCameraWorkingMode(Camera, 9));
                // The sound receiver has no exposure and the camera has no touch layout, so both
                // are refused, as is a 1000-byte swap save.
                Assert.False(device.GetExposure(Sound, out _));
                Assert.False(device.GetDataPartitionIdTouchScreenLayout(Camera, out _));
                Assert.False(device.SwapSave(Camera, parameterId, 1000));
            }
        }

        [Fact]
        public void PartitionsAreWrittenAndReadBackAcrossBlocksAndSectors()
        {
            using (new PluggedHidDevice())
            using (var device = Open())
            {
                // The touch layout partition has four 128-byte sectors with 4-byte words, so it
                // holds 512 bytes.
                Assert.True(device.GetDataPartitionIdTouchScreenLayout(Root, out var id));
                Assert.True(device.GetDataPartitionInformation(Root, id, out var sectorSize, out var sectorCount, out var wordSize));
                Assert.Equal(new[] { 128, 4, 4 }, new int[] { sectorSize, sectorCount, wordSize });

                // The 300 bytes span two full sectors and part of a third; the read returns the
                // whole 512-byte partition, with the 212 unwritten bytes reading as 0xFF.
                var data = Enumerable.Range(0, 300).Select(i => (byte)(i * 13 + 1)).ToArray();
                Assert.True(device.WriteDataPartition(Root, id, data));
                Assert.True(device.ReadDataPartition(Root, id, out var read));
                Assert.Equal(512, read.Length);
                Assert.Equal(data, read.Take(300));
                Assert.All(read.Skip(300), b => Assert.Equal(0xFF, b));
                // Partition access leaves diagnosis off on the root.
                Assert.True(device.GetDiagnosis(Root, out var diagnosis));
                Assert.False(diagnosis);

                // partition 5 holds 72 KiB, more than a 16-bit offset reaches
                var large = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7 + i / 256)).ToArray();
                // Within fails the test if the 70,000-byte write runs longer than 30 s.
                Assert.True(Ot2020DeviceTests.Within(() => device.WriteDataPartition(Root, 5, large)));
                Assert.True(device.ReadDataPartition(Root, 5, out var largeRead));
                Assert.Equal(large, largeRead.Take(large.Length));

                // A 513-byte write exceeds the 512-byte partition and is refused, and reading the
                // unknown partition 77 fails.
                Assert.False(device.WriteDataPartition(Root, id, new byte[513]));
                Assert.False(device.ReadDataPartition(Root, 77, out _));
            }
        }

        [Fact]
        public void InputReportsAreReassembledAndOutOfSequenceBlocksDropped()
        {
            // The plug object is kept so the test can write raw 64-byte input blocks as the device
            // would send them.
            using (var plug = new PluggedHidDevice())
            using (var device = Open())
            {
                var reports = new List<byte[]>();
                var received = new SemaphoreSlim(0);
                // Each reassembled report releases the semaphore once, so each Wait consumes
                // exactly one report.
                device.InputReportReceived += (sender, e) => { lock (reports) reports.Add(e.InputReportData); received.Release(); };

                var payload = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
                // The 100 bytes go in two blocks, 56 bytes and then 44 bytes with the last flag
                // set, and come out as one 100-byte report.
                plug.WriteInputReport(Block(payload, 0, 56, false));
                plug.WriteInputReport(Block(payload, 56, 44, true));
                Assert.True(received.Wait(5000));
                lock (reports) Assert.Equal(payload, Assert.Single(reports));

                // A block at offset 60 does not follow the 56 bytes already held, so the partial
                // report is dropped; the flagged block at offset 0 then yields a report of just 20
                // bytes, for two reports in all.
                plug.WriteInputReport(Block(payload, 0, 56, false));
                plug.WriteInputReport(Block(payload, 60, 40, true));
                plug.WriteInputReport(Block(payload, 0, 20, true));
                Assert.True(received.Wait(5000));
                lock (reports) Assert.Equal(payload.Take(20), reports.Last());
                lock (reports) Assert.Equal(2, reports.Count);

                // Turning on camera polling makes the device send a 4096-byte image through the
                // same reassembly; it arrives as the third report.
                Assert.True(device.SetPollingDataReport(Camera));
                Assert.True(received.Wait(5000));
                Assert.True(device.SetPollingDataNotReport(Camera));
                lock (reports) Assert.Equal(4096, reports[2].Length);
            }
        }

        /// <summary>
        /// Lays out one 64-byte input block: 0x18 first, then a last-flag byte, a 32-bit offset at
        /// byte 2 and a 16-bit size at byte 6, both in machine byte order, then the payload from
        /// byte 8, which leaves room for 56 payload bytes.
        /// </summary>
        private static byte[] Block(byte[] payload, int offset, int size, bool last)
        {
            var block = new byte[64];
            block[0] = 0x18;
            block[1] = (byte)(last ? 1 : 0);
            BitConverter.GetBytes(offset).CopyTo(block, 2);
            BitConverter.GetBytes((ushort)size).CopyTo(block, 6);
            Array.Copy(payload, offset, block, 8, size);
            return block;
        }
    }
}
