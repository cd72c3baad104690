/*
 * Declares the Win32 Raw Input calls in user32.dll, used to list raw input devices and read a
 * device's name, preparsed data or info struct. GetRawInputDeviceInfo is declared three times, and
 * the overloads differ only in the buffer type: a raw pointer, an RID_DEVICE_INFO struct, or a
 * StringBuilder. SetLastError lets failures be read through Marshal.GetLastWin32Error.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace AIBarDeviceManager
{
    static class RawInput
    {
        /// <summary>
        /// Passing IntPtr.Zero returns the device count in puiNumDevices. cbSize must be the
        /// marshalled size of RAWINPUTDEVICELIST, and a return of -1 signals an error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetRawInputDeviceList(
            IntPtr pRawInputDeviceList,
            ref UInt32 puiNumDevices,
            UInt32 cbSize
        );

        /// <summary>
        /// With IntPtr.Zero as pData, pcbSize receives the buffer size required; a second call then
        /// fills a buffer of that size.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetRawInputDeviceInfo(
            IntPtr hDevice,
            UInt32 uiCommand,
            IntPtr pData,
            ref UInt32 pcbSize
        );

        /// <summary>
        /// The struct's cbSize field must be set to its own size before this call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetRawInputDeviceInfo(
            IntPtr hDevice,
            UInt32 uiCommand,
            ref RID_DEVICE_INFO pData,
            ref UInt32 pcbSize
        );

        /// <summary>
        /// The StringBuilder must have room for at least pcbSize characters.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetRawInputDeviceInfo(
            IntPtr hDevice,
            UInt32 uiCommand,
            StringBuilder pData,
            ref UInt32 pcbSize
        );

        internal static class CONST_DEFINE
        {
            public const int RIDI_PREPARSEDDATA = 0x20000005;
            public const int RIDI_DEVICENAME = 0x20000007;  // the return valus is the character length, not the byte size
            public const int RIDI_DEVICEINFO = 0x2000000b;
            /// <summary>
            /// These type codes appear in dwType of both structs, and RIM_TYPEHID marks the hid
            /// member as valid.
            /// </summary>
            public const int RIM_TYPEMOUSE = 0;
            public const int RIM_TYPEKEYBOARD = 1;
            public const int RIM_TYPEHID = 2;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTDEVICELIST
        {
            /// <summary>
            /// hDevice is pointer-sized, so the struct takes 8 bytes in a 32-bit process and 16
            /// bytes (12 padded) in a 64-bit one.
            /// </summary>
            public IntPtr hDevice;
            public int dwType;
        }


        /// <summary>
        /// Explicit layout overlays the mouse, keyboard and hid members like a union. They start at
        /// offset 8, after two 4-byte ints, and dwType says which member is valid.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct RID_DEVICE_INFO
        {
            [FieldOffset(0)]
            public int cbSize;
            [FieldOffset(4)]
            public int dwType;
            [FieldOffset((8))]
            public RID_DEVICE_INFO_MOUSE mouse;
            [FieldOffset((8))]
            public RID_DEVICE_INFO_KEYBOARD keyboard;
            [FieldOffset((8))]
            public RID_DEVICE_INFO_HID hid;
        }

        internal struct RID_DEVICE_INFO_MOUSE
        {
            public int dwId;
            public int dwNumberOfButtons;
            public int dwSampleRate;
            /// <summary>
            /// By default a bool marshals as a 4-byte Win32 BOOL, which matches this field's native
            /// size.
            /// </summary>
            public bool fHasHorizontalWheel;
        }

        internal struct RID_DEVICE_INFO_KEYBOARD
        {
            public int dwType;
            public int dwSubType;
            public int dwKeyboardMode;
            public int dwNumberOfFunctionKeys;
            public int dwNumberOfIndicators;
            public int dwNumberOfKeysTotal;
        }

    }
}
