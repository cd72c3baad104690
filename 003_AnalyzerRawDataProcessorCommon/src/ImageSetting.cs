/*
 * Image component setting: size plus processor and calibration bytes, which TypeInvoker copies.
 */
namespace Analyzer.RawDataProcessor.Common {
    public class ImageSetting : Setting.Meta.ISetting {
        public ushort Width;

        public ushort Height;

        public byte[] ImageProcessorParameter;

        public byte[] ImageCalibrating;
    }
}
