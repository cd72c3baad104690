/*
 * Plain data structs for HID details: the IDs and usage reported by raw input, and a device's
 * path, handle, attributes, capabilities and preparsed-data pointer.
 */
using System;

namespace AIBarDeviceManager
{
    /// <summary>
    /// RawInput.RID_DEVICE_INFO overlays this struct at byte offset 8, so its field order must not
    /// change.
    /// </summary>
    public struct RID_DEVICE_INFO_HID
    {
        public int dwVendorId;
        public int dwProductId;
        public int dwVersionNumber;
        public UInt16 usUsagePage;
        public UInt16 usUsage;
    }

    public struct HidDeviceInfo
    {
        public string DevicePath;
        public IntPtr DeviceHandle;
        public WindowsAPI.HIDD_ATTRIBUTES Attributes;
        public WindowsAPI.HIDP_CAPS HidCaps;
        public IntPtr PreparseData;

    }
}
