/*
 * Watches for HID devices that match a usage page, usage, vendor ID and product ID, and raises
 * arrival and removal events for them. Start clears the list of known paths and reports each
 * matching device already present. It then creates a DeviceNotifyWindow, whose arrival events are
 * checked again against all four filter values; removals are passed on unchanged. Both paths share
 * _DevicePathList, so each path is announced once, and removal is raised only for paths that were
 * announced. Calling Start or Stop a second time does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AIBarDeviceManager
{
    /// <summary>
    /// 周辺装置を監視して、対応しているデバイスを列挙するクラス。
    /// </summary>
    public class HidDeviceWatch
    {
        /// <summary>
        /// Subscribe before calling Start: with no handler attached, OnDeviceArrialed returns
        /// before recording the path, so devices found at Start are neither reported nor tracked.
        /// </summary>
        public event EventHandler<DeviceChangeEventArgs> DeviceArrialed;
        public event EventHandler<DeviceChangeEventArgs> DeviceRemoved;
        private DeviceNotifyWindow _NotifyWindow;
        public int UsagePage
        {
            get;
        }

        public int Usage
        {
            get;
        }

        public int VendorId
        {
            get;
        }

        public int ProductId
        {
            get;
        }


        public HidDeviceWatch(int usagePage, int usage, int vendorId, int productId)
        {
            UsagePage = usagePage;
            Usage = usage;
            VendorId = vendorId;
            ProductId = productId;
        }

        public void Start()
        {
            if(_NotifyWindow != null)
            {
                return;
            }

            // Clearing the list here lets a Start after Stop report devices that are still plugged
            // in.
            _DevicePathList.Clear();
            FindPlugDevices();
            _NotifyWindow = new DeviceNotifyWindow();
            _NotifyWindow.DeviceChange += _NotifyWindow_DeviceChange;
        }

        private List<string> _DevicePathList = new List<string>();

        private void FindPlugDevices()
        {
            // Paths found here come from a search that already uses the four filter values, so
            // they are not checked again.
            var devices = HidDevice.FindHidDevices(UsagePage, Usage, VendorId, ProductId);
            foreach (var devicePath in devices)
            {
                OnDeviceArrialed(new DeviceChangeEventArgs(DeviceChangeEventType.Arrial, devicePath));
            }
        }

        private void _NotifyWindow_DeviceChange(object sender, DeviceChangeEventArgs e)
        {
            // A notification may be for any device, so its attributes are read and compared with
            // every filter value. If GetDeviceInfo fails, the arrival is dropped.
            if(e.EventType == DeviceChangeEventType.Arrial)
            {
                HidDeviceInfo info = new HidDeviceInfo();
                if(HidDevice.GetDeviceInfo(e.DevicePath, ref info))
                {
                    if((info.Attributes.VendorID == VendorId) && (info.Attributes.ProductID == ProductId) && (info.HidCaps.UsagePage == UsagePage) && (info.HidCaps.Usage == Usage))
                    {
                        OnDeviceArrialed(e);
                    }
                }
            }
            else if(e.EventType == DeviceChangeEventType.Removed)
            {
                // Removals are not filtered here; OnDeviceRemoved ignores any path that was never
                // announced.
                OnDeviceRemoved(e);
            }
        }

        private void OnDeviceRemoved(DeviceChangeEventArgs e)
        {
            if (DeviceRemoved == null)
            {
                return;
            }

            // A path that was never announced is ignored, which also covers other devices.
            if (_DevicePathList.IndexOf(e.DevicePath) < 0)
            {
                return;
            }

            // The path is dropped only after the handlers run, so a later arrival on the same path
            // is reported again.
            DeviceRemoved(this, e);
            _DevicePathList.Remove(e.DevicePath);
        }

        private void OnDeviceArrialed(DeviceChangeEventArgs e)
        {
            if(DeviceArrialed == null)
            {
                return;
            }

            // Paths are compared with ordinal string equality, and a path already in the list is
            // not reported twice.
            if(_DevicePathList.IndexOf(e.DevicePath) >= 0)
            {
                return;
            }
            _DevicePathList.Add(e.DevicePath);

           DeviceArrialed(this, e);
        }

        public void Stop()
        {
            if(_NotifyWindow == null)
            {
                return;
            }

            // Stop leaves _DevicePathList as it is; the next Start clears it.
            _NotifyWindow.DeviceChange -= _NotifyWindow_DeviceChange;
            _NotifyWindow.DestroyHandle();
            _NotifyWindow = null;
        }
    }
}
