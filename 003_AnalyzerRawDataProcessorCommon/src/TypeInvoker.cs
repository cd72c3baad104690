/*
 * Converts a component setting into its simulator parameter through a static table that maps
 * setting types to converters. Each converter casts the setting and copies its fields into a new
 * parameter, and Convert uses the first entry whose key the setting's runtime type is assignable
 * to.
 */
using System;
using System.Collections.Generic;

namespace Analyzer.RawDataProcessor.Common {
    public class TypeInvoker {
        private delegate Simulator.Net.RawDataProcessor.ComponentParameter ConvertInnerInvoker(Setting.Meta.ISetting source);
        
        /// <summary>
        /// Builds the converter table, so a new setting kind needs an entry here or Convert throws.
        /// </summary>
        private static Dictionary<Type, TypeInvoker> createTable() {
            return new Dictionary<Type, TypeInvoker> {
                { typeof(ImageSetting), new TypeInvoker((source) => {
                    // ImageCalibrating goes into CalibratingParamter, and the byte array
                    // references are assigned rather than cloned.
                    return new Simulator.Net.RawDataProcessor.ImageParameter() {
                        CalibratingParamter = ((ImageSetting)source).ImageCalibrating,
                        Width = ((ImageSetting)source).Width,
                        Height = ((ImageSetting)source).Height,
                        ImageProcessorParameter = ((ImageSetting)source).ImageProcessorParameter
                    };
                }) },
                { typeof(SoundWaveSetting), new TypeInvoker((source) => {
                    return new Simulator.Net.RawDataProcessor.SoundWaveParameter() {
                        BytesPerSample = ((SoundWaveSetting)source).BytesPerSample,
                        SamplesPerFrame = ((SoundWaveSetting)source).SamplesPerFrame,
                        MinValue = ((SoundWaveSetting)source).MinValue,
                        MaxValue = ((SoundWaveSetting)source).MaxValue,
                        SoundWaveProcessorParameter = ((SoundWaveSetting)source).ProcessorParameter
                    };
                }) }
            };
        }

        private readonly ConvertInnerInvoker convertInner;

        private TypeInvoker(ConvertInnerInvoker convertInner) {
            this.convertInner = convertInner;
        }

        static Dictionary<Type, TypeInvoker> invokers = createTable();

        /// <summary>
        /// A null source throws NullReferenceException at GetType.
        /// </summary>
        public static Simulator.Net.RawDataProcessor.ComponentParameter Convert(Setting.Meta.ISetting source) {
            foreach (var invoker in invokers) {
                // IsAssignableFrom also matches subclasses of a registered setting type.
                if(invoker.Key.IsAssignableFrom(source.GetType()))
                    return invoker.Value.convertInner.Invoke(source);
            }
            // Reached when no registered type matches the setting's runtime type.
            throw new ArgumentOutOfRangeException();
        }
    }
}
