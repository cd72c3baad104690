/*
 * Immutable pair of device path and serial number; only code in this assembly can create one
 * through Create, and DeviceManager.Create opens the device by its Path.
 */
using Ot2020.Sdk.Net.NativeInterface;

namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     若干OT2020设备的描述信息 
    /// </summary>
    public class DeviceDescription
    {
        public readonly string Path;
        public readonly string Sn;

        internal static DeviceDescription Create(string path, string sn)
        {
            return new DeviceDescription(path, sn);
        }

        private DeviceDescription(string path, string sn)
        {
            Path = path;
            Sn = sn;
        }
    }
}
