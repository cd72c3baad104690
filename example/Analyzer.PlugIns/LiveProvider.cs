using System;
using System.Linq;
using Analyzer.RawDataProcessor.Common;
using Galdetix.Analyzer;
using Ot2020.Sdk.Net;

namespace Analyzer.PlugIns
{
    /// <summary>
    /// Live frames from the first Ot2020 device: the setting describes its camera's image, and
    /// each polled raw image becomes one frame.
    /// </summary>
    public class LiveProvider : Provider<Setting, Frame>
    {
        private const byte Root = 0, Camera = 1;

        private DeviceManager device;
        private DeviceManager.Interrupt receiving;

        public override string ToString()
        {
            return "Ot2020 device (live)";
        }

        public override object Prepare()
        {
            return null;
        }

        public override Setting GetSetting(object param, out object privateObject)
        {
            var description = DeviceManager.Enumerate().FirstOrDefault();
            if (description == null)
            {
                throw new InvalidOperationException("No Ot2020 device found.");
            }
            var opened = DeviceManager.Create(description);
            try
            {
                var image = opened.GetImageInformation(Camera);
                var setting = new Setting
                {
                    TouchScreenLayout = opened.ReadDataPartition(Root, opened.GetDataPartitionIdTouchScreenLayout(Root)),
                    Data = new[]
                    {
                        new Setting.Meta
                        {
                            FrameSize = opened.GetPollingDataInformation(Camera).Size,
                            Setting = new ImageSetting
                            {
                                Width = image.Width,
                                Height = image.Height,
                                ImageProcessorParameter = opened.ReadDataPartition(Camera, opened.GetDataPartitionIdImageProcessorParameter(Camera)),
                                ImageCalibrating = opened.ReadDataPartition(Camera, opened.GetDataPartitionIdImageCalibrating(Camera)),
                            },
                        },
                    },
                };
                OnMessaged(new ProviderMessage { Message = string.Format("{0} ({1}): {2}x{3} images", description.Path, description.Sn, image.Width, image.Height) });
                privateObject = opened;
                return setting;
            }
            catch
            {
                opened.Dispose();
                throw;
            }
        }

        public override void Start(object param, object privateObject)
        {
            device = (DeviceManager)privateObject;
            receiving = device.CreateReceiving(null, raw => OnReceived(new Frame { Data = new[] { raw } }));
            device.SetPollingDataReport(Camera);
        }

        public override void Stop()
        {
            if (device != null)
            {
                device.SetPollingDataNotReport(Camera);
                receiving.Dispose();
                device.Dispose();
                device = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
            base.Dispose(disposing);
        }
    }
}
