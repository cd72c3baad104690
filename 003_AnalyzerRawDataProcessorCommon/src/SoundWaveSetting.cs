/*
 * Sound wave setting: sample width, samples per frame, value range and processor bytes.
 */
namespace Analyzer.RawDataProcessor.Common {
    public class SoundWaveSetting : Setting.Meta.ISetting {
        public byte BytesPerSample;

        public ushort SamplesPerFrame;

        public uint MinValue;

        public uint MaxValue;

        public byte[] ProcessorParameter;
    }
}
