/*
 * Checks that the feature builders pack their inputs into byte blocks that open with a two-letter
 * tag, and that the processor parameter dumps its settings in the same way. Layout and calibrating
 * blocks hold a unit or count code in the header and store floats from offset 4, which are read
 * back here with BitConverter. The parameter block stores small integers in its header and one
 * byte pair per entry from offset 12. Out-of-range inputs either yield null or throw
 * ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using Ot2020.ServiceFeature.Net.Types;
using Xunit;
using Feature = Ot2020.ServiceFeature.Net.ServiceFeature;

namespace Features.Tests
{
    /// <summary>
    /// J32-J34 through Ot2020.ServiceFeature.Net on the ServiceFeature stand-in.
    /// </summary>
    public class ServiceFeatureTests
    {
        private static readonly Rectangle open = new Rectangle(1, 2, 3, 4);
        private static readonly Rectangle display = new Rectangle(5, 6, 7, 8);

        [Fact]
        public void LayoutCarriesAreasCamerasAndTheMappedUnit()
        {
            var cameras = new[] { new CameraAttitude(10, 20, 0.5f), new CameraAttitude(30, 40, 0.25f) };
            var layout = Feature.TouchScreenLayoutCreate(open, display, cameras, LengthUnit.Inch);
            Assert.Equal(64, layout.Length);
            // Byte 2 is the unit code, 5 for inches here and 1 for millimetres below, and byte 3
            // is the camera count, 2.
            Assert.Equal(new byte[] { (byte)'T', (byte)'L', 5, 2 }, layout.Take(4));
            // Fourteen floats follow: the open rectangle, the display rectangle, then three values
            // per camera, filling 4 + 14 × 4 = 60 of the 64 bytes.
            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 10, 20, 0.5f, 30, 40, 0.25f },
                Enumerable.Range(0, 14).Select(i => BitConverter.ToSingle(layout, 4 + 4 * i)));
            // A null camera array is accepted; only the unit code is checked here.
            Assert.Equal(1, Feature.TouchScreenLayoutCreate(open, display, null, LengthUnit.Millimeter)[2]);
        }

        [Fact]
        public void LayoutIsNullForAnUnmappedUnitAndARefusedStatusThrows()
        {
            Assert.Null(Feature.TouchScreenLayoutCreate(open, display, null, (LengthUnit)99));
            var three = Enumerable.Repeat(new CameraAttitude(0, 0, 0), 3).ToArray();
            // Three cameras are more than the layout takes, so creation throws rather than
            // returning null.
            Assert.Throws<ArgumentOutOfRangeException>(() => Feature.TouchScreenLayoutCreate(open, display, three, LengthUnit.Meter));
        }

        [Fact]
        public void CalibratingCarriesEverySource()
        {
            var calibrating = Feature.ImageCalibratingCreate(new[] { new CalibratingSource(1.5f, 0.25f, -0.5f), new CalibratingSource(2, 3, 4) });
            Assert.Equal(new byte[] { (byte)'I', (byte)'C', 2 }, calibrating.Take(3));
            // Two sources fill six floats, and the seventh float, at offset 28, stays 0.
            Assert.Equal(new[] { 1.5f, 0.25f, -0.5f, 2, 3, 4, 0 }, Enumerable.Range(0, 7).Select(i => BitConverter.ToSingle(calibrating, 4 + 4 * i)));
            Assert.Equal(0, Feature.ImageCalibratingCreate(null)[2]);
        }

        [Fact]
        public void ParameterDumpReflectsFocusExposureAndVerticalOffset()
        {
            using (var parameter = new Feature.ImageProcessorParameter(8, 4))
            {
                parameter.SetFocus(3, 1, 2);
                parameter.SetExposure(0x0123);
                parameter.SetVerticalOffset(-2);
                var dump = parameter.Dump();
                Assert.Equal(12 + 2 * 8, dump.Length);
                // The header holds the tag, then 8 and 4 as 16-bit little-endian values, then
                // exposure 0x0123 low byte first, then vertical offset -2 as the byte 0xFE.
                Assert.Equal(new byte[] { (byte)'P', (byte)'R', 8, 0, 4, 0, 0x23, 0x01, 0xFE }, dump.Take(9));
                // From offset 12 each of the 8 entries takes two bytes: unset entries read 0, 4,
                // while entry 3 (bytes 18 and 19) holds the focus values 1, 2.
                Assert.Equal(new byte[] { 0, 4, 0, 4, 0, 4, 1, 2, 0, 4 }, dump.Skip(12).Take(10));
                // Index 8 is one past the last of the 8 entries.
                Assert.Throws<ArgumentOutOfRangeException>(() => parameter.SetFocus(8, 0, 1));
            }
            Assert.Throws<ArgumentOutOfRangeException>(() => new Feature.ImageProcessorParameter(0, 4));
        }
    }
}
