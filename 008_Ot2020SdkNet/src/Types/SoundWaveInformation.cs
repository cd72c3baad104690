/*
 * Immutable description of sound wave samples: bytes per sample, samples per frame, the value
 * range and the byte order. DeviceManager.GetSoundWaveInformation builds it through Create after
 * converting the raw byte-order value with the ByteOrder extension. The other four values are
 * stored as reported, with no range check here.
 */
using Ot2020.Sdk.Net.NativeInterface;

namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     声波信息
    /// </summary>
    public class SoundWaveInformation
    {
        /// <summary>
        /// 数据每采样字节数.取值1-4.
        /// </summary>
        public readonly byte BytesPerSample;
        /// <summary>
        /// 帧长度
        /// </summary>
        public readonly ushort SamplesPerFrame;
        /// <summary>
        /// 数据最小值
        /// </summary>
        public readonly uint MinValue;
        /// <summary>
        /// 数据最大值
        /// </summary>
        public readonly uint MaxValue;
        /// <summary>
        /// 数据编码规则
        /// </summary>
        public readonly ByteOrder ByteOrder;

        private SoundWaveInformation(byte bytesPerSample, ushort samplesPerFrame, uint minValue, uint maxValue, ByteOrder byteOrder)
        {
            BytesPerSample = bytesPerSample;
            SamplesPerFrame = samplesPerFrame;
            MinValue = minValue;
            MaxValue = maxValue;
            ByteOrder = byteOrder;
        }

        public static SoundWaveInformation Create(byte bytesPerSample, ushort samplesPerFrame, uint minValue, uint maxValue, ByteOrder byteOrder)
        {
            return new SoundWaveInformation(bytesPerSample, samplesPerFrame, minValue, maxValue, byteOrder);
        }
    }
}
