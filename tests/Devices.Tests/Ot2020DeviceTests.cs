/*
 * Drives DeviceManager through enumeration, component description, image capture, camera settings,
 * data partitions, swap buffers, polling reports, reset and serial number. The device is present
 * without plugging; each test opens it from the single enumerated description and disposes it at
 * the end. A refused command surfaces as an Ot2020Exception carrying the device status, not as a
 * return value. Within is also used by the HID tests to bound long partition writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ot2020.Sdk.Net;
using Ot2020.Sdk.Net.Exceptions;
using Ot2020.Sdk.Net.Types;
using Xunit;

namespace Devices.Tests
{
    /// <summary>
    /// J25-J31 through DeviceManager on the Ot2020 stand-in (stubs/ot2020). Root is component 0,
    /// the camera 1 and the sound-wave receiver 2.
    /// </summary>
    [Collection("Ot2020 device")]
    public class Ot2020DeviceTests
    {
        /// <summary>
        /// Component numbers, passed as the first argument of each call.
        /// </summary>
        private const byte Root = 0, Camera = 1, Sound = 2;

        /// <summary>
        /// Fails unless exactly one device is enumerated.
        /// </summary>
        private static DeviceManager Open()
        {
            return DeviceManager.Create(Assert.Single(DeviceManager.Enumerate()));
        }

        /// <summary>
        /// Runs a call that must end within 30 s, and returns its result.
        /// </summary>
        internal static T Within<T>(Func<T> call)
        {
            // The call runs on a pool thread, so a hung device call fails the test after 30 s
            // instead of blocking it; if the call threw, task.Result raises the error wrapped in
            // an AggregateException.
            var task = Task.Run(call);
            Assert.True(task.Wait(30000), "the call did not end");
            return task.Result;
        }

        [Fact]
        public void DeviceIsEnumeratedOpenedAndDescribed()
        {
            var description = Assert.Single(DeviceManager.Enumerate());
            Assert.Equal("ot2020-sim-0", description.Path);
            Assert.False(string.IsNullOrEmpty(description.Sn));
            // A null description gives null instead of throwing.
            Assert.Null(DeviceManager.Create(null));

            using (var device = DeviceManager.Create(description))
            {
                Assert.Equal(3, device.GetComponentCount(Root));
                // Each inbound chunk carries at most 56 bytes of content, which sets the progress
                // steps of GetImage below.
                Assert.Equal(56u, device.GetPathInformation(Camera).MaxInDataContentSize);
                var firmware = device.GetFirmwareVersion(Camera);
                Assert.Equal('C', firmware.Type);
                Assert.Equal(1, firmware.Major);
                Assert.True(device.CheckInterface(Camera, InterfaceId.ImageCollector));
                Assert.False(device.CheckInterface(Root, InterfaceId.ImageCollector));
                Assert.True(device.CheckInterface(Root, InterfaceId.PollingForwarder));
                var uuid = device.GetComponentUuid(Camera);
                Assert.Equal(16, uuid.Length);
                // The high nibble of byte 6 is 1, the version nibble of a version-1 UUID; the
                // camera and the sound receiver have different UUIDs.
                Assert.Equal(0x10, uuid[6] & 0xF0);
                Assert.NotEqual(uuid, device.GetComponentUuid(Sound));
                var image = device.GetImageInformation(Camera);
                // The camera image is 128 by 32 at one byte per pixel, 4096 bytes in all.
                Assert.Equal(new[] { 1, 128, 32 }, new[] { (int)image.BytesPerPixel, image.Width, image.Height });
                var sound = device.GetSoundWaveInformation(Sound);
                Assert.Equal(ByteOrder.LittleEndian, sound.ByteOrder);
                Assert.Equal(128, sound.SamplesPerFrame);
            }
        }

        [Fact]
        public void ARefusedStatusBecomesAnOt2020Exception()
        {
            using (var device = Open())
            {
                // GetExposure on component 9 fails with status 2, reading partition 99 fails with
                // status 3, and the sound receiver has no image information.
                var exception = Assert.Throws<Ot2020Exception>(() => device.GetExposure(9));
                Assert.Equal(2, exception.Status);
                Assert.Equal(3, Assert.Throws<Ot2020Exception>(() => device.ReadDataPartition(Camera, 99)).Status);
                Assert.Throws<Ot2020Exception>(() => device.GetImageInformation(Sound));
            }
        }

        [Fact]
        public void ImagesComeInChunksAndFollowTriggers()
        {
            using (var device = Open())
            {
                var progress = new List<uint>();
                // The 4096 bytes arrive in 56-byte chunks; 73 full chunks reach 4088, and a last
                // chunk of 8 bytes ends at 4096, with each running total passed to the progress
                // callback.
                var first = device.GetImage(Camera, 4096, (value, total) => progress.Add(value));
                var chunks = Enumerable.Range(1, 73).Select(i => (uint)(i * 56)).Concat(new[] { 4096u });
                Assert.Equal(chunks, progress);
                // A shorter request returns the first bytes of the same image.
                Assert.Equal(first.Take(1000), device.GetImage(Camera, 1000));
                // past the image's 4096 bytes the device answers nothing
                Assert.Equal(first.Concat(new byte[904]), Within(() => device.GetImage(Camera, 5000)));

                // The exchanged result encodes the brightest pixel: its column as a 16-bit
                // little-endian value in bytes 2 and 3, its row in byte 4 and its value in byte 5.
                // With a width of 128, index 1000 gives column 104 and row 7.
                var result = device.ExchangeImageResult(Camera);
                var peak = Array.IndexOf(first, first.Max());
                Assert.Equal(peak % 128, result[2] | result[3] << 8);
                Assert.Equal(peak / 128, result[4]);
                Assert.Equal(first.Max(), result[5]);

                // TriggerAll on the root produces a new image and advances byte 0 of the result by
                // one.
                device.TriggerAll(Root);
                var next = device.GetImage(Camera, 4096);
                Assert.NotEqual(first, next);
                Assert.Equal(result[0] + 1, device.ExchangeImageResult(Camera)[0]);
            }
        }

        [Fact]
        public void CameraSettingsAreReadBackAndShowInTheImage()
        {
            using (var device = Open())
            {
                // Each setting reads back as written, and diagnosis is switched off again before
                // imaging.
                device.SetExposure(Camera, 320);
                device.SetVerticalOffset(Camera, -5);
                device.SetLightSource(Camera, false);
                device.SetDiagnosis(Camera, true);
                Assert.Equal(320, device.GetExposure(Camera));
                Assert.Equal(-5, device.GetVerticalOffset(Camera));
                Assert.False(device.GetLightSource(Camera));
                Assert.True(device.GetDiagnosis(Camera));
                device.SetDiagnosis(Camera, false);

                // With the light off, the brightest row is the middle row 16 moved by the vertical
                // offset of -5, which gives row 11.
                var dark = device.GetImage(Camera, 4096);
                Assert.Equal(32 / 2 - 5, Array.IndexOf(dark, dark.Max()) / 128);
                // Turning the light on and setting working mode 2 raises the first pixel by 50
                // over the dark image; mode 9 is refused with an exception.
                device.SetLightSource(Camera, true);
                device.SetCameraWorkingMode(Camera, 2);
                var light = device.GetImage(Camera, 4096);
                Assert.Equal(dark[0] + 30 + 20, light[0]);
                device.SetCameraWorkingMode(Camera, 0);
                Assert.Throws<Ot2020Exception>(() => device.SetCameraWorkingMode(Camera, 9));
            }
        }

        [Fact]
        public void PartitionsAreWrittenAndReadAcrossChunksAndSectors()
        {
            using (var device = Open())
            {
                // The camera holds partitions 2 and 3.
                Assert.Equal(new byte[] { 2, 3 }, device.GetAllDataPartitions(Camera));
                var id = device.GetDataPartitionIdImageCalibrating(Camera);
                Assert.Equal(2, id);
                Assert.Equal(3, device.GetDataPartitionIdImageProcessorParameter(Camera));
                Assert.Equal(1, device.GetDataPartitionIdTouchScreenLayout(Root));
                Assert.Equal(4, device.GetDataPartitionIdSoundWaveProcessorParameter(Sound));

                var data = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();
                var progress = new List<uint>();
                // Three 40-byte chunks reach 120, an 8-byte chunk closes the sector at 128, and
                // chunks of 40 and 32 bytes reach 200.
                device.WriteDataPartition(Camera, id, data, (value, total) => progress.Add(value));
                // 40-byte chunks that never cross the 128-byte sector end
                Assert.Equal(new uint[] { 40, 80, 120, 128, 168, 200 }, progress);

                // The partition reads back whole at 256 bytes, with the 56 unwritten bytes as
                // 0xFF, and the read leaves diagnosis off.
                device.SetDiagnosis(Camera, false);
                var read = device.ReadDataPartition(Camera, id);
                Assert.Equal(256, read.Length);
                Assert.Equal(data, read.Take(200));
                Assert.All(read.Skip(200), b => Assert.Equal(0xFF, b));
                Assert.False(device.GetDiagnosis(Camera));

                device.GetDataPartitionDuration(Camera, id, out var total, out var rest);
                Assert.Equal(50, total);
                Assert.Equal(50, rest);

                // A 257-byte write exceeds the 256-byte partition and throws
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => device.WriteDataPartition(Camera, id, new byte[257]));

                // partition 5 holds 72 KiB, more than a 16-bit offset reaches
                var large = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7 + i / 256)).ToArray();
                // Within bounds the 70,000-byte write; the first 70,000 bytes read back must equal
                // what was written.
                Within(() => { device.WriteDataPartition(Root, 5, large); return true; });
                Assert.Equal(large, device.ReadDataPartition(Root, 5).Take(large.Length));
            }
        }

        [Fact]
        public void ParametersAreBuiltInSwapSavedAndLoaded()
        {
            using (var device = Open())
            {
                // The swap holds 256 bytes and the parameter block takes 32 of them.
                Assert.Equal(256, device.GetSwapCapacity(Camera));
                var size = device.GetImageProcessorParameterSize(Camera);
                Assert.Equal(32, size);
                var id = device.GetDataPartitionIdImageProcessorParameter(Camera);

                // The block built after setting exposure 0x1234 carries that value in
                // little-endian order at bytes 6 and 7, after 'IP' and two 16-bit values.
                device.SetExposure(Camera, 0x1234);
                device.CreateImageProcessorParameterToSwap(Camera);
                var parameter = device.SwapRead(Camera, 0, size);
                Assert.Equal(new byte[] { (byte)'I', (byte)'P', 128, 0, 32, 0, 0x34, 0x12 }, parameter.Take(8));
                // SwapSave copies the first size bytes of the swap into the partition.
                device.SwapSave(Camera, id, size);
                Assert.Equal(parameter, device.ReadDataPartition(Camera, id).Take(size));

                // A new exposure changes the rebuilt block; SwapLoad brings the saved block back
                // into swap, and a 32-byte read reports a single progress step of 32.
                device.SetExposure(Camera, 400);
                device.CreateImageProcessorParameterToSwap(Camera);
                Assert.NotEqual(parameter, device.SwapRead(Camera, 0, size));
                device.SwapLoad(Camera, id, size);
                var progress = new List<uint>();
                Assert.Equal(parameter, device.SwapRead(Camera, 0, size, (value, total) => progress.Add(value)));
                Assert.Equal(new uint[] { 32 }, progress);
                // Reads take an offset and a length; a 100-byte read returns 100 bytes although
                // the block is only 32.
                Assert.Equal(parameter.Skip(4).Take(4), device.SwapRead(Camera, 4, 4));
                Assert.Equal(100, device.SwapRead(Camera, 0, 100).Length);
            }
        }

        [Fact]
        public void ReportingDeliversRawImagesAndProcessedResults()
        {
            using (var device = Open())
            {
                // Camera polling data is a 4096-byte image and sound polling data is a sound wave;
                // component 1 polling status reads back as set.
                var information = device.GetPollingDataInformation(Camera);
                Assert.Equal(PollingDataType.Image, information.Type);
                Assert.Equal(4096u, information.Size);
                Assert.Equal(PollingDataType.SoundWave, device.GetPollingDataInformation(Sound).Type);
                Assert.Equal(new byte[] { Camera, Sound }, device.GetPollingComponents(Root));
                device.SetPollingComponentsStatus(Camera, 0x13);
                Assert.Equal(0x13, device.GetPollingComponentsStatus(Camera));
                Assert.Equal(device.GetDeviceTag(Root), device.GetDeviceTag(Camera));

                var raw = new List<byte[]>();
                var processed = new List<byte[]>();
                var twoFrames = new ManualResetEventSlim();
                // CreateReceiving takes a callback for processed results, which gets the
                // component, a frame byte and a buffer, and a callback for raw frames; disposing
                // it stops both, as the last TriggerAll shows.
                using (device.CreateReceiving(
                    (component, frame, buffer) => { lock (processed) processed.Add(new[] { component, frame }.Concat(buffer).ToArray()); },
                    buffer => { lock (raw) { raw.Add(buffer); if (raw.Count == 2) twoFrames.Set(); } }))
                {
                    // After two raw frames, polling is turned off; the count is sampled twice 100
                    // ms apart to show that no more frames arrive.
                    device.SetPollingDataReport(Camera);
                    Assert.True(twoFrames.Wait(5000));
                    device.SetPollingDataNotReport(Camera);
                    Thread.Sleep(100);
                    int count;
                    lock (raw) count = raw.Count;
                    Thread.Sleep(100);
                    lock (raw) Assert.Equal(count, raw.Count);
                    Assert.All(raw, frame => Assert.Equal(4096, frame.Length));
                    Assert.NotEqual(raw[0], raw[1]);

                    // TriggerAll on the camera has delivered exactly one processed result by the
                    // time it returns: the component, the frame byte and 8 bytes.
                    device.TriggerAll(Camera);
                    var result = Assert.Single(processed);
                    Assert.Equal(Camera, result[0]);
                    Assert.Equal(8 + 2, result.Length);
                }
                // Once the receiver is disposed, a trigger adds nothing.
                device.TriggerAll(Camera);
                Assert.Single(processed);
            }
        }

        [Fact]
        public void ResetAndSerialNumber()
        {
            using (var device = Open())
            {
                device.SetExposure(Camera, 999);
                // Reset returns 0x55 for the camera and restores exposure to 400; a reset of
                // component 9 returns another value.
                Assert.Equal(0x55, device.SetDeviceReset(Camera));
                Assert.Equal(400, device.GetExposure(Camera));
                Assert.NotEqual(0x55, device.SetDeviceReset(9));

                // GetSerialNumber takes a maximum length: 32 returns the three bytes set, and 2
                // returns the first two; the original number is written back afterwards.
                var serial = device.GetSerialNumber(Sound, 32);
                device.SetSerialNumber(Sound, new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, device.GetSerialNumber(Sound, 32));
                Assert.Equal(new byte[] { 1, 2 }, device.GetSerialNumber(Sound, 2));
                device.SetSerialNumber(Sound, serial);
            }
        }
    }
}
