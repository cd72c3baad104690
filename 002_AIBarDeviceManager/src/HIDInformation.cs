/*
 * Describes what a device can exchange: image layout, sound-wave sample format, the type and size
 * of polling data, and size limits per path. Each class hides its constructor behind a static
 * Create factory and has only readonly fields, so a value cannot change once created. Both enums
 * keep zero for Unknown, so a default-initialized field reads as Unknown.
 */
using System;

namespace AIBarDeviceManager
{
    public enum PollingDataType
    {
        Unknown = 0,
        Image,
        SoundWave,
    }

    public enum ByteOrder
    {
        Unknown = 0,
        LittleEndian,
        BigEndian,
    }

    public class ImageInformation
    {
        /// <summary>
        /// The byte and ushort fields cap their values at 255 and 65535.
        /// </summary>
        public readonly byte     BytesPerPixel;
        public readonly ushort   Width;
        public readonly ushort   Height;

        private ImageInformation(byte bytesPerPixel, ushort width, ushort height)
        {
            BytesPerPixel = bytesPerPixel;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Create does not check its arguments, so zero sizes are accepted.
        /// </summary>
        public   static ImageInformation Create(byte bytesPerPixel, ushort width, ushort height)
        {
            return new ImageInformation(bytesPerPixel, width, height);
        }
    }

    public class SoundWaveInformation
    {
        /// <summary>
        /// No range check is made here, so a MinValue greater than MaxValue is accepted as given.
        /// </summary>
        public static SoundWaveInformation Create(byte bytesPerSample, ushort samplesPerFrame, uint minValue, uint maxValue, ByteOrder byteOrder)
        {
            return new SoundWaveInformation(bytesPerSample, samplesPerFrame, minValue, maxValue, byteOrder);
        }

        public readonly byte    BytesPerSample;
        public readonly ushort  SamplesPerFrame;
        public readonly uint    MinValue;
        public readonly uint    MaxValue;
        /// <summary>
        /// This may be Unknown, the enum's zero value.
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
    }

    /// <summary>
    /// 通信可能なデータを表すクラス
    /// </summary>
    public class PollingDataInformation
    {
        /// <summary>
        /// Unknown, the zero value, is a valid input to Create.
        /// </summary>
        public readonly PollingDataType Type; 
        /// <summary>
        /// Because this is UInt32, the largest size it can hold is 4294967295.
        /// </summary>
        public readonly UInt32 Size;
        
        public static PollingDataInformation Create(PollingDataType type, UInt32 size)
        {
            return new PollingDataInformation(type, size);
        }

        private PollingDataInformation(PollingDataType type, uint size)
        {
            Type = type;
            Size = size;
        }
    }

    /// <summary>
    /// The four size limits are independent values, and none of them is checked against the others.
    /// </summary>
    public class PathInformation
    {
        /// <summary>
        /// Because this is ushort, it can hold at most 65535.
        /// </summary>
        public readonly ushort  ResponseDelayUs;
        public readonly UInt32  MaxOutGetContentSize;
        public readonly UInt32  MaxOutSetContentSize;
        public readonly UInt32  MaxOutExchangeContentSize;
        public readonly UInt32  MaxInDataContentSize;

        public static PathInformation Create(ushort responseDelayUs, UInt32 maxOutGetContentSize, UInt32 maxOutSetContentSize, UInt32 maxOutExchangeContentSize, UInt32 maxInDataContentSize)
        {
            return new PathInformation(responseDelayUs, maxOutGetContentSize, maxOutSetContentSize, maxOutExchangeContentSize, maxInDataContentSize);
        }

        /// <summary>
        /// Being private, this constructor can only be reached through Create.
        /// </summary>
        private PathInformation(ushort responseDelayUs, UInt32 maxOutGetContentSize, UInt32 maxOutSetContentSize, UInt32 maxOutExchangeContentSize, UInt32 maxInDataContentSize)
        {
            ResponseDelayUs = responseDelayUs;
            MaxOutGetContentSize = maxOutGetContentSize;
            MaxOutSetContentSize = maxOutSetContentSize;
            MaxOutExchangeContentSize = maxOutExchangeContentSize;
            MaxInDataContentSize = maxInDataContentSize;
        }
    }
}
