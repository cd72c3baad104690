/*
 * Turns HID device-interface arrivals and removals into DeviceChange events that carry the device
 * path, using a hidden message-only window. The constructor creates the handle, which fires
 * OnHandleChange; that registers for notifications on the HID interface class, and a handle that
 * goes back to zero unregisters. WndProc then filters WM_DEVICECHANGE messages and passes matching
 * ones to OnDeviceChange.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AIBarDeviceManager
{
    class DeviceNotifyWindow : NativeWindow
    {
        public event EventHandler<DeviceChangeEventArgs> DeviceChange;

        /// <summary>
        /// Registration handle returned by RegisterDeviceNotification; zero means not registered,
        /// and both the register and unregister paths test it first.
        /// </summary>
        IntPtr _DeviceNotifyHandle = IntPtr.Zero;

        public DeviceNotifyWindow()
        {
            CreateParams param = new CreateParams();
            param.ClassStyle = 0;
            param.ExStyle = 0;
            param.Style = 0;
            param.Caption = "DeviceNotifyWindow";
            // HWND_MESSAGE as parent makes a message-only window: it is never shown but can still
            // receive messages sent to its handle.
            param.Parent = (IntPtr)WindowsAPI.WindowHandle.HWND_MESSAGE;
            CreateHandle(param);
        }

        private void UnregisterDeviceNotification()
        {
            if (_DeviceNotifyHandle != IntPtr.Zero)
            {
                WindowsAPI.UnregisterDeviceNotification(_DeviceNotifyHandle);
            }
        }

        private unsafe void RegisterDeviceNotification()
        {
            if (_DeviceNotifyHandle == IntPtr.Zero)
            {
                WindowsAPI.DEV_BROADCAST_DEVICEINTERFACE broadcastDevice = new WindowsAPI.DEV_BROADCAST_DEVICEINTERFACE();
                broadcastDevice.dbcc_size = Marshal.SizeOf(broadcastDevice);
                broadcastDevice.dbcc_devicetype = WindowsAPI.DBT_DEVTYPE_DEVICEINTERFACE;
                // Filling dbcc_classguid with the HID interface GUID limits notifications to HID
                // device interfaces.
                WindowsAPI.HidD_GetHidGuid(ref broadcastDevice.dbcc_classguid);

                // The filter struct is a local on the stack, so its address is taken directly in
                // unsafe code rather than marshalled to unmanaged memory.
                IntPtr DevBroadcastDeviceInterfaceIntPtr = (IntPtr)(void*)(&broadcastDevice);
                _DeviceNotifyHandle = WindowsAPI.RegisterDeviceNotification(Handle, DevBroadcastDeviceInterfaceIntPtr, (uint)WindowsAPI.DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);
            }
        }

        protected override void OnHandleChange()
        {
            if (Handle != IntPtr.Zero)
            {
                RegisterDeviceNotification();
            }
            else
            {
                UnregisterDeviceNotification();
            }
        }

        /// <summary>
        /// Device-interface arrivals and removals become DeviceChange events; every other message
        /// goes to the base window procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The device type is checked before the name is read, because only device-interface
            // broadcasts have a dbcc_name at that offset. A zero LParam is rejected before any
            // read.
            if (m.Msg == WindowsAPI.WM_DEVICECHANGE && m.LParam != IntPtr.Zero
                && (m.WParam.ToInt32() == WindowsAPI.DBT_DEVICEARRIVAL || m.WParam.ToInt32() == WindowsAPI.DBT_DEVICEREMOVECOMPLETE)
                && Marshal.ReadInt32(m.LParam, (int)Marshal.OffsetOf(typeof(WindowsAPI.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_devicetype")) == WindowsAPI.DBT_DEVTYPE_DEVICEINTERFACE)
            {
                // The path is read as a null-terminated UTF-16 string that starts at the dbcc_name
                // offset inside the broadcast.
                string devPath = Marshal.PtrToStringUni(m.LParam + (int)Marshal.OffsetOf(typeof(WindowsAPI.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name"));
                OnDeviceChange(m.WParam.ToInt32() == WindowsAPI.DBT_DEVICEARRIVAL ? DeviceChangeEventType.Arrial : DeviceChangeEventType.Removed, devPath);
                return;
            }
            base.WndProc(ref m);
        }

        private void OnDeviceChange(DeviceChangeEventType changeType, string devPath)
        {
            if (DeviceChange != null)
            {
                DeviceChange(this, new DeviceChangeEventArgs(changeType, devPath));
            }
        }
    }

    /// <summary>
    /// Carries the kind of change and the device path taken from the broadcast.
    /// </summary>
    public class DeviceChangeEventArgs : EventArgs
    {
        public string DevicePath { get; }
        public DeviceChangeEventType EventType { get; }

        public DeviceChangeEventArgs(DeviceChangeEventType eventType, string devicePath)
        {
            DevicePath = devicePath;
            EventType = eventType;
        }
    }
}
