using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Analyzer.RawDataProcessor.Common;
using Galdetix.Analyzer.Pipe.BaseRecorder;
using Galdetix.Controls;

namespace Analyzer.PlugIns
{
    /// <summary>
    /// Records frames to a ".frames" file.
    /// </summary>
    public class FrameRecorderCreator : BaseRecorderProcessorCreator<Setting, Frame>
    {
        protected override ISerializerCreator<Setting, Frame> SerializerCreator
        {
            get { return new FrameCodec.Creator(); }
        }

        protected override string DefaultExtension
        {
            get { return "frames"; }
        }

        protected override string ProcessorId
        {
            get { return "Frame recorder"; }
        }

        public override string ToString()
        {
            return "Frame recorder";
        }
    }

    /// <summary>
    /// Plays a ".frames" file back, showing each frame's first image.
    /// </summary>
    public class FrameRecordPlayer : BaseRecorderProvider<Setting, Frame>
    {
        protected override string DefaultExtension
        {
            get { return "frames"; }
        }

        public override string ToString()
        {
            return "Frame record player";
        }

        protected override IDeserializer<Frame> CreateDeserializer(byte[] serializedSetting, out Setting setting)
        {
            setting = FrameCodec.ReadSetting(serializedSetting);
            return new FrameCodec(setting);
        }

        protected override IDataDemonstration<Setting, Frame> CreateDemonstration()
        {
            return new FrameDemonstration();
        }
    }

    /// <summary>
    /// A frame on file is each component's bytes, padded or cut to its frame size, back to back.
    /// The setting goes into the file's information block.
    /// </summary>
    internal class FrameCodec : ISerializer<Frame>, IDeserializer<Frame>
    {
        internal class Creator : ISerializerCreator<Setting, Frame>
        {
            public ISerializer<Frame> Create(Setting setting, out byte[] serializedSetting)
            {
                serializedSetting = WriteSetting(setting);
                return new FrameCodec(setting);
            }
        }

        private readonly uint[] sizes;

        public FrameCodec(Setting setting)
        {
            sizes = setting.Data.Select(meta => meta.FrameSize).ToArray();
        }

        public uint BufferLength
        {
            get { return (uint)sizes.Sum(size => size); }
        }

        public byte[] Serialize(Frame data)
        {
            var buffer = new byte[BufferLength];
            var offset = 0;
            for (var i = 0; i < sizes.Length; i++)
            {
                Array.Copy(data.Data[i], 0, buffer, offset, Math.Min(data.Data[i].Length, (int)sizes[i]));
                offset += (int)sizes[i];
            }
            return buffer;
        }

        public Frame Deserialize(byte[] data)
        {
            var offset = 0;
            return new Frame
            {
                Data = sizes.Select(size =>
                {
                    var part = new byte[size];
                    Array.Copy(data, offset, part, 0, size);
                    offset += (int)size;
                    return part;
                }).ToArray(),
            };
        }

        private static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            writer.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null)
            {
                writer.Write(bytes);
            }
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }

        internal static byte[] WriteSetting(Setting setting)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                WriteBytes(writer, setting.TouchScreenLayout);
                writer.Write(setting.Data.Length);
                foreach (var meta in setting.Data)
                {
                    writer.Write(meta.FrameSize);
                    var image = meta.Setting as ImageSetting;
                    var sound = meta.Setting as SoundWaveSetting;
                    writer.Write(image != null ? 'I' : 'S');
                    if (image != null)
                    {
                        writer.Write(image.Width);
                        writer.Write(image.Height);
                        WriteBytes(writer, image.ImageProcessorParameter);
                        WriteBytes(writer, image.ImageCalibrating);
                    }
                    else
                    {
                        writer.Write(sound.BytesPerSample);
                        writer.Write(sound.SamplesPerFrame);
                        writer.Write(sound.MinValue);
                        writer.Write(sound.MaxValue);
                        WriteBytes(writer, sound.ProcessorParameter);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        internal static Setting ReadSetting(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                var setting = new Setting { TouchScreenLayout = ReadBytes(reader), Data = new Setting.Meta[reader.ReadInt32()] };
                for (var i = 0; i < setting.Data.Length; i++)
                {
                    setting.Data[i] = new Setting.Meta { FrameSize = reader.ReadUInt32() };
                    if (reader.ReadChar() == 'I')
                    {
                        setting.Data[i].Setting = new ImageSetting { Width = reader.ReadUInt16(), Height = reader.ReadUInt16(), ImageProcessorParameter = ReadBytes(reader), ImageCalibrating = ReadBytes(reader) };
                    }
                    else
                    {
                        setting.Data[i].Setting = new SoundWaveSetting { BytesPerSample = reader.ReadByte(), SamplesPerFrame = reader.ReadUInt16(), MinValue = reader.ReadUInt32(), MaxValue = reader.ReadUInt32(), ProcessorParameter = ReadBytes(reader) };
                    }
                }
                return setting;
            }
        }
    }

    /// <summary>
    /// Shows each frame's first image, one panel pixel per image byte.
    /// </summary>
    internal class FrameDemonstration : IDataDemonstration<Setting, Frame>
    {
        private readonly Panel container = new Panel { AutoScroll = true };
        private GrayImagePanel image;

        public Control Control
        {
            get { return container; }
        }

        public Control Demonstrator
        {
            get { return container; }
        }

        public void Initialize(Setting setting)
        {
            var first = setting.Data.Select(meta => meta.Setting).OfType<ImageSetting>().FirstOrDefault();
            if (first != null)
            {
                image = new GrayImagePanel { Location = Point.Empty, Size = new Size(first.Width, first.Height) };
                container.Controls.Add(image);
            }
        }

        public void SetData(Frame value)
        {
            if (image != null && value.Data.Length > 0)
            {
                image.SetImage(value.Data[0]);
            }
        }

        public void SetData(object data)
        {
            SetData((Frame)data);
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}
