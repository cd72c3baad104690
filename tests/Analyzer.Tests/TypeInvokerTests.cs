/*
 * Checks that TypeInvoker.Convert turns an ImageSetting into an ImageParameter and a
 * SoundWaveSetting into a SoundWaveParameter field by field, passing byte arrays on by reference,
 * and that it throws ArgumentOutOfRangeException for any other setting type.
 */
using System;
using Analyzer.RawDataProcessor.Common;
using Simulator.Net.RawDataProcessor;
using Xunit;

namespace Analyzer.Tests
{
    public class TypeInvokerTests
    {
        /// <summary>
        /// Empty, and only there as a setting type that Convert has no case for.
        /// </summary>
        private class OtherSetting : Setting.Meta.ISetting
        {
        }

        [Fact]
        public void ConvertCarriesEveryFieldOfBothSettingsAndRejectsAnyOther()
        {
            var image = new ImageSetting { Width = 160, Height = 80, ImageProcessorParameter = new byte[] { 1, 2 }, ImageCalibrating = new byte[] { 3 } };
            var imageParameter = Assert.IsType<ImageParameter>(TypeInvoker.Convert(image));
            Assert.Equal(160, imageParameter.Width);
            Assert.Equal(80, imageParameter.Height);
            Assert.Same(image.ImageProcessorParameter, imageParameter.ImageProcessorParameter);
            // Assert.Same requires the very same arrays, not copies. ImageCalibrating lands in
            // CalibratingParamter.
            Assert.Same(image.ImageCalibrating, imageParameter.CalibratingParamter);

            var sound = new SoundWaveSetting { BytesPerSample = 2, SamplesPerFrame = 256, MinValue = 10, MaxValue = 4000, ProcessorParameter = new byte[] { 9 } };
            var soundParameter = Assert.IsType<SoundWaveParameter>(TypeInvoker.Convert(sound));
            Assert.Equal(2, soundParameter.BytesPerSample);
            Assert.Equal(256, soundParameter.SamplesPerFrame);
            Assert.Equal(10u, soundParameter.MinValue);
            Assert.Equal(4000u, soundParameter.MaxValue);
            Assert.Same(sound.ProcessorParameter, soundParameter.SoundWaveProcessorParameter);

            Assert.Throws<ArgumentOutOfRangeException>(() => TypeInvoker.Convert(new OtherSetting()));
        }
    }
}
