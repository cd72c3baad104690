/*
 * Immutable record of a firmware type character and four version numbers, built only through
 * Create, which DeviceManager.GetFirmwareVersion calls with the five values read from the device
 * in the same order.
 */
namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     固件产品及版本信息
    /// </summary>
    public class FirmwareVersion
    {
        public readonly char Type;
        public readonly byte Major;
        public readonly byte Minor;
        public readonly ushort Build;
        public readonly ushort Revision;
        public static FirmwareVersion Create(char type, byte major, byte minor, ushort build, ushort revision)
        {
            return new FirmwareVersion(type, major, minor, build, revision);
        }
        private FirmwareVersion(char type, byte major, byte minor, ushort build, ushort revision)
        {
            this.Type = type;
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }
    }

}
