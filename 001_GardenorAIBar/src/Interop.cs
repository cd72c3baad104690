/*
 * Declares the entry points and callback signatures of the native AIBarAPI.dll, all using the
 * cdecl calling convention and ANSI strings. InitializAIBarAPI and CleanupAIBarAPI open and close
 * a session. The register and unregister pairs attach callbacks to a device handle. The query
 * calls fill ref parameters and report success as a bool.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Gardenor.AIBar
{
	/// <summary>
	/// The value is cast to int and passed to InitializAIBarAPI; its values 1 and 2 match
	/// APPLICATION_TYPE_WINDOW and APPLICATION_TYPE_SERVICE.
	/// </summary>
	public enum ApplicationType
	{
		Window = 1,	//WPF .Net4+  or WinForms .Net2+, or others happended to .Net's application
		Service	//Windows service
	}

	public abstract class Interop
	{



		public const Int32 APPLICATION_TYPE_WINDOW = 1;
		public const Int32 APPLICATION_TYPE_SERVICE = 2;

		/// <summary>
		/// Bool returns and parameters use the default 4-byte Win32 BOOL marshalling. Each delegate
		/// argument is turned into a native function pointer, which the caller must keep reachable
		/// while it stays registered.
		/// </summary>
		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool InitializAIBarAPI( int ownerType, EVT_AIBAR_HIDDEVICE_ARRIVAL_NOTIFY arrivalNotifyCallback);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void CleanupAIBarAPI();

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool RegisterAIBarRemovedNotify(IntPtr handle, EVT_AIBAR_HIDDEVICE_REMOVED_NOTIFY removedNotify);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void UnregisterAIBarRemovedNotify(IntPtr handle);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool RegisterAIBarDataReceivedNotify(IntPtr handle, EVT_AIBAR_HIDDEVICE_DATARECEIVED_NOTIFY dataReceivedCallback);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void UnregisterAIBarDataReceivedNotify(IntPtr handle);



		/// <summary>
		/// The StringBuilder is marshalled as a writable ANSI character buffer, and maxLen carries
		/// its capacity; AIBarDevice ignores the int result.
		/// </summary>
		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetAIBarDevicePath(IntPtr handle, StringBuilder sbPath, int maxLen);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool SimulateTouchScreen(IntPtr handle, bool enabled);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool GetAIBarTag(IntPtr handle, ref byte tag);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool GetAIBarWidth(IntPtr handle, ref UInt16 width);

		[DllImport(@"AIBarAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		internal static extern bool GetAIBarHeight(IntPtr handle, ref UInt16 height);



		// Notification callbacks
		internal delegate void EVT_AIBAR_HIDDEVICE_ARRIVAL_NOTIFY(IntPtr handle);
		/// <summary>
		/// Native code passes a pointer to the report and its byte length; AIBarDevice reads that
		/// pointer only inside the callback, copying the bytes before it raises any event.
		/// </summary>
		internal delegate void EVT_AIBAR_HIDDEVICE_DATARECEIVED_NOTIFY(IntPtr handle, IntPtr receivedData, Int32 dataLength);
		internal delegate void EVT_AIBAR_HIDDEVICE_REMOVED_NOTIFY(IntPtr handle);
	}
}
