using System.Runtime.InteropServices;

namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    /// Called by the native enumeration once per device, with its native path and serial number.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void DeviceCallback(nint destination, nint path, nint sn);
}
