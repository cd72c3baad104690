/*
 * Command codes that HidDevice.GetCommand writes into byte 5 of each 64-byte feature report, next
 * to a token in byte 4. Most setting pairs share one code, such as vertical offset 10 or exposure
 * 11. The device tells the two apart by the token: Get codes go out with Token_Get and Set codes
 * with Token_Set. The codes are grouped by subsystem, not listed in numeric order.
 */
namespace AIBarDeviceManager
{
    public class CommandID
    {
        public const byte GetFirmwareVersion = 1;
        public const byte CheckInterface = 2;
        public const byte GetComponentCount = 3;
        public const byte GetPathInformation = 4;

        public const byte SetTest = 0;
        public const byte TriggerAll = 5;

        //ImageCollector
        public const byte SetImageCollectorMode = 6;
        public const byte GetImageCollectorMode = 6;
        public const byte GetImageInformation = 7;
        public const byte GetImageData = 8;

        public const byte SetVerticalOffset = 10;
        public const byte GetVerticalOffset = 10;

        public const byte SetExposure = 11;
        public const byte GetExposure = 11;

        public const byte SetLightSourceEnabled = 12;
        public const byte GetLightSourceEnabled = 12;

        //DataPartition
        public const byte GetAllDataPartitionId = 13;
        public const byte GetDataPartitionInformation = 14;
        public const byte GetDataPartitionDuration = 15;
        public const byte DataPartitionRead = 16;
        /// <summary>
        /// Erase shares 15 with GetDataPartitionDuration, and Write shares 16 with
        /// DataPartitionRead. HidDevice sends erase and write with Token_Set and the read with
        /// Token_Get, so the token picks the operation.
        /// </summary>
        public const byte DataPartitionErase = 15;
        public const byte DataPartitionWrite = 16;
        public const byte GetDataPartitionIdImageCalibrating = 17;
        public const byte GetDataPartitionIdImageProcessorParameter = 18;
        public const byte GetDataPartitionIdTouchScreenLayout = 19;

        public const byte SetDiagnosis = 20;
        public const byte GetDiagnosis = 20;

        public const byte GetSwapCapacity = 21;
        public const byte SwapRead = 22;
        public const byte SwapWrite = 22;

        //ImageProcessor
        public const byte GetImageProcessorParameterSize = 23;
        public const byte CreateImageProcessorParameterToSwap = 24;
        public const byte SwapSave = 25;
        public const byte SwapLoad = 26;

        //HidDevice
        public const byte GetComponentUuid = 27;
        public const byte SetIapStart= 28;
        public const byte GetIapStatus = 29;
        /// <summary>
        /// SetIapData shares 29 with GetIapStatus, and both serial-number commands share 30; here
        /// too the token selects the direction.
        /// </summary>
        public const byte SetIapData = 29;
        public const byte GetChipSerialNumber = 30;
        public const byte SetChipSerialNumber = 30;

        public const byte GetPollingDataInformation = 33;
        /// <summary>
        /// Turning polling reports on and off uses 38 and 39, out of sequence with the polling
        /// codes around them.
        /// </summary>
        public const byte SetPollingDataReport = 38;
        public const byte SetPollingDataNotReport = 39;
        public const byte GetPollingComponents = 34;

        public const byte GetSoundWaveInformation = 35;

        public const byte GetDeviceTag = 36;

        //SoundWaveProcessor
        public const byte GetDataPartitionIdSoundWaveProcessorParameter = 37;

        public const byte SetCameraWorkingMode = 40;
        public const byte SetSystemReset = 41;

        //PollingComponents
        public const byte SetPollingComponentsStatus = 42;
        public const byte GetPollingComponentsStatus = 42;
    }

}
