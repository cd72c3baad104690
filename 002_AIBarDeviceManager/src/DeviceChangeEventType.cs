/*
 * Names the two kinds of device change reported to watchers: a device arriving or leaving.
 */
namespace AIBarDeviceManager
{
    public enum DeviceChangeEventType
    {
        Arrial,
        Removed,
    }
}
