namespace Analyzer.RawDataProcessor.Common {
    public partial class Setting {
        public partial class Meta {
            /// <summary>
            /// A component setting; TypeInvoker converts each kind into its simulator parameter.
            /// </summary>
            public interface ISetting {
            }

            /// <summary>
            /// Frame size recorded together with the component setting it describes.
            /// </summary>
            public uint FrameSize;
            public ISetting Setting;
        }

        public byte[] TouchScreenLayout;

        public Meta[] Data;
    }
}
