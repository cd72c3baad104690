/*
 * Immutable version record that HidDevice.GetFirmwareVersion fills through Create from reply bytes
 * 8 to 14: a type character, one-byte major and minor numbers, and little-endian 16-bit build and
 * revision.
 */
using System;

namespace AIBarDeviceManager
{
    public class FirmwareVersion
    {
        public readonly char Type;
        public readonly byte Major;
        public readonly byte Minor;
        public readonly UInt16 Build;
        public readonly UInt16 Revision;

        public static FirmwareVersion Create(char type, byte major, byte minor, UInt16 build, UInt16 revision)
        {
            return new FirmwareVersion(type, major, minor, build, revision);
        }

        private FirmwareVersion(char type, byte major, byte minor, UInt16 build, UInt16 revision)
        {
            this.Type = type;
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }
    }
}
