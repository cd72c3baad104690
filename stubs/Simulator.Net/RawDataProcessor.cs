// Stand-in for the raw-data simulator's own .NET library (Simulator.Net), which no registry
// serves: only the parameter types and the members that Analyzer.RawDataProcessor.Common's
// TypeInvoker sets.
namespace Simulator.Net.RawDataProcessor {
    public abstract class ComponentParameter {
    }

    public class ImageParameter : ComponentParameter {
        public ushort Width;

        public ushort Height;

        public byte[] ImageProcessorParameter;

        public byte[] CalibratingParamter;
    }

    public class SoundWaveParameter : ComponentParameter {
        public byte BytesPerSample;

        public ushort SamplesPerFrame;

        public uint MinValue;

        public uint MaxValue;

        public byte[] SoundWaveProcessorParameter;
    }
}
