/*
 * Checks ImageProcessor, CameraFitter and SourceCollection from Ot2020.LocalService.Net on small
 * synthetic frames. Image and Process produce an 8-byte result for a 16x8 frame with two bright
 * pixels, and the fitter tests feed these results in pairs, one per camera. The extern alias
 * reaches SmartPtr in the LocalService assembly, which the first test uses to view the result
 * bytes.
 */
extern alias LocalService;

using System;
using System.Collections.Generic;
using System.Linq;
using Ot2020.LocalService.Net;
using Xunit;

namespace Features.Tests
{
    /// <summary>
    /// J23 and J24 through Ot2020.LocalService.Net on the LocalFeature stand-in.
    /// </summary>
    public class LocalServiceTests
    {
        /// <summary>
        /// A 16x8 image, dark but for two bright pixels at (x, y) and (x + 1, y).
        /// </summary>
        private static byte[] Image(int x, int y)
        {
            // The background is 20 and the pair is 220 and 230, so a setting of 200 keeps only the
            // pair; x must stay below 15 so both pixels fit in the row.
            var image = Enumerable.Repeat((byte)20, 16 * 8).ToArray();
            image[y * 16 + x] = 220;
            image[y * 16 + x + 1] = 230;
            return image;
        }

        private static byte[] Process(int x, int y)
        {
            // The third argument is a one-byte setting; at 250, neither bright pixel passes, and
            // the fitter tests see that frame as giving no position.
            using (var processor = new ImageProcessor(16, 8, new byte[] { 200 }))
            {
                return processor.Process(Image(x, y));
            }
        }

        [Fact]
        public void ProcessSaysWhereTheBrightPixelsLie()
        {
            // For pixels at (10, 3) the result gives count 1, peak 230 and 2 pixels, then the
            // 16-bit value 168 (10 * 16 + 8) at byte 4 and 48 (3 * 16) at byte 6.
            var result = Process(10, 3);
            Assert.Equal(8, result.Length);
            Assert.Equal(1, result[0]);
            Assert.Equal(230, result[1]);
            Assert.Equal(2, result[2]);
            Assert.Equal(10 * 16 + 8, BitConverter.ToUInt16(result, 4));
            Assert.Equal(3 * 16, BitConverter.ToUInt16(result, 6));

            // Dump(4, 4) returns bytes 4 to 7 of the wrapped buffer.
            using (var blob = new LocalService::Galdetix.Helpers.SmartPtr(result))
            {
                Assert.Equal(result.Skip(4), blob.Dump(4, 4));
            }
        }

        [Fact]
        public void FitterPrecalculatesAndFitsCollectedItems()
        {
            // The layout is the 20 bytes 0 to 19; the second argument gives one offset pair per
            // camera, (2, 0) and (0, 4).
            var layout = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
            using (var fitter = new CameraFitter(layout, new[] { new byte[] { 2, 0 }, new byte[] { 0, 4 } }))
            using (var straight = new SourceCollection(SourceCollection.FitType.Straight, 2))
            using (var empty = new SourceCollection(SourceCollection.FitType.Vertical, 2))
            {
                // Precalculate averages each camera's position plus its offset: x is (10 + 2 + 4 +
                // 0) / 2 = 8 and y is (3 + 0 + 5 + 4) / 2 = 6; when one camera sees no pair it
                // returns null.
                var point = fitter.Precalculate(new[] { Process(10, 3), Process(4, 5) });
                Assert.Equal((10 + 2 + 4 + 0) / 2, point.X);
                Assert.Equal((3 + 0 + 5 + 4) / 2, point.Y);
                var dark = new ImageProcessor(16, 8, new byte[] { 250 });
                Assert.Null(fitter.Precalculate(new[] { Process(10, 3), dark.Process(Image(4, 5)) }));
                dark.Dispose();

                // The straight collection gets two items and the vertical one stays empty.
                straight.AddItem(new[] { Process(10, 3), Process(4, 5) });
                straight.AddItem(new[] { Process(2, 1), Process(6, 1) });
                var progress = new List<byte>();
                var previews = new List<KeyValuePair<ushort, CameraFitter.PointU16>>();
                // Fit reports progress 0, 50 and 100 and one preview per item of collection 0,
                // with x values 8 and 5, where 5 is ((2 + 2) + (6 + 0)) / 2. The first 14 layout
                // bytes are kept, and the 16-bit values at 14, 16 and 18 become 2, 6 and 4.
                var fitted = fitter.Fit(new[] { straight.GetHandle(), empty.GetHandle() }, progress.Add, previews.Add);

                Assert.Equal(new byte[] { 0, 50, 100 }, progress);
                Assert.Equal(new ushort[] { 0, 0 }, previews.Select(p => p.Key));
                Assert.Equal(new ushort[] { 8, 5 }, previews.Select(p => p.Value.X));
                Assert.Equal(layout.Length, fitted.Length);
                Assert.Equal(layout.Take(14), fitted.Take(14));
                Assert.Equal(new ushort[] { 2, (8 + 5) / 2, (6 + 3) / 2 }, new[] { 14, 16, 18 }.Select(i => BitConverter.ToUInt16(fitted, i)));

                // With only the empty collection, Fit returns null, and it accepts null callbacks.
                Assert.Null(fitter.Fit(new[] { empty.GetHandle() }, null, null));
            }
        }
    }
}
