/*
 * Wraps a native touch-bar HID device handle as a .NET object with events. Initialize gives the
 * native library a static arrival callback, and each arrival builds an AIBarDevice. That object
 * reads the device path, registers its own removal and data callbacks, and is handed to the static
 * AIBarDeviceArrival event. Data callbacks copy the native buffer, unpack it into a
 * HidReportHhCustom0Packet and raise DataReceived. A removal raises DeviceRemoved and then
 * disposes, which unregisters both callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Gardenor.AIBar
{
	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs args);

	public class DataReceivedEventArgs : EventArgs
	{
		private HidReportHhCustom0Packet _TouchPacket;
		public HidReportHhCustom0Packet TouchPacket
		{
			get { return _TouchPacket; }
		}
		public DataReceivedEventArgs(byte[] data)
		{
			// The buffer must match the packed struct size exactly: with Pack = 1 that is 1 report
			// byte plus 25 frame bytes (1 status byte, two 11-byte touches and a 2-byte scan
			// time), so 26.
			if (data.Length != Marshal.SizeOf<HidReportHhCustom0Packet>())
			{
				throw new ArgumentOutOfRangeException("data.Length error.");
			}
			// The bytes are staged in unmanaged memory so PtrToStructure can unpack the by-value
			// array of touches, and the block is freed right after that copy.
			IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HidReportHhCustom0Packet)));
			Marshal.Copy(data, 0, pData, data.Length);
			_TouchPacket = Marshal.PtrToStructure<HidReportHhCustom0Packet>(pData);
			Marshal.FreeHGlobal(pData);

		}
	}
	public class AIBarDevice : IDisposable
	{

		public delegate void SkizzeHidDeviceArrivalEventHandler(AIBarDevice hidDevice);
		/// <summary>
		/// Held in a static field so the delegate stays reachable while the native library may call
		/// it; if it were collected, the library would be calling a dead function pointer.
		/// </summary>
		private static readonly Interop.EVT_AIBAR_HIDDEVICE_ARRIVAL_NOTIFY _OnAIBarDeviceArrival = new Interop.EVT_AIBAR_HIDDEVICE_ARRIVAL_NOTIFY(OnAIBarDeviceArrival);

		/// <summary>
		/// The per-instance callback delegates are kept in fields for the same reason, until
		/// Dispose unregisters them.
		/// </summary>
		private readonly Interop.EVT_AIBAR_HIDDEVICE_REMOVED_NOTIFY _OnDeviceRemoved;
		private  readonly Interop.EVT_AIBAR_HIDDEVICE_DATARECEIVED_NOTIFY _OnDataReceived;
		// witch recognized skizze HID device plug in, then will called
		public static event SkizzeHidDeviceArrivalEventHandler AIBarDeviceArrival;

		public event EventHandler DeviceRemoved;

		public event DataReceivedEventHandler DataReceived;

		public IntPtr NativeHandle{ get; private set; }
		public string NativeHidDevicePath { get; }

		private static void OnAIBarDeviceArrival(IntPtr handle)
		{
			// A new wrapper is built for every arrival notification, even when nothing subscribes
			// to the event.
			AIBarDeviceArrival?.Invoke(new AIBarDevice(handle));
		}
		public static bool Initialize( ApplicationType appType)
		{
			return Interop.InitializAIBarAPI((int)appType, _OnAIBarDeviceArrival);
		}
		public static void Cleanup()
		{
			Interop.CleanupAIBarAPI();
		}
		public int GetTag()
		{
			byte tag = 0;
			// The native byte tag is widened to int, so results range from 0 to 255.
			if (!Interop.GetAIBarTag(NativeHandle, ref tag))
			{
				throw new ExternalException("GetAIBarTag failed");
			}
			return tag;
		}
		/// <summary>
		/// Unlike GetTag, this passes the native success flag back instead of throwing.
		/// </summary>
		public bool GetWidth(ref UInt16 width)
		{
			return Interop.GetAIBarWidth(NativeHandle,ref width);
		}
		public bool GetHeight(ref UInt16 height)
		{
			return Interop.GetAIBarHeight(NativeHandle, ref height);
		}
		public void SmulateTouchScreen(bool enabled)
		{

			if (!Interop.SimulateTouchScreen(NativeHandle, enabled))
			{
				throw new ExternalException("SimulateTouchScreen failed");
			}
		}

		private AIBarDevice(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
			{
				throw new ArgumentNullException("handle");
			}
			_OnDeviceRemoved = new Interop.EVT_AIBAR_HIDDEVICE_REMOVED_NOTIFY(OnDeviceRemoved);
			_OnDataReceived = new Interop.EVT_AIBAR_HIDDEVICE_DATARECEIVED_NOTIFY(OnDataReceived);
			// The path is read into a 256-character buffer before the callbacks are registered, so
			// it is already set before any event can fire.
			StringBuilder sbPath = new StringBuilder(256);
			Interop.GetAIBarDevicePath(handle, sbPath, sbPath.Capacity);
			NativeHidDevicePath = sbPath.ToString();
			AssignNativeSkizzeHidDevice(handle);
		}
		private void OnDeviceRemoved(IntPtr handle)
		{
			// Subscribers run before the callbacks are unregistered, so they can still use
			// NativeHandle and the path.
			DeviceRemoved?.Invoke(this, EventArgs.Empty);
			Dispose();
		}
		private void OnDataReceived(IntPtr handle, IntPtr data, int length)
		{
			// Reports of any other size than 26 bytes are dropped, because DataReceivedEventArgs
			// would throw on them.
			if ( length != Marshal.SizeOf<HidReportHhCustom0Packet>())
			{
				return;
			}
			byte[] recv = new byte[length];
			Marshal.Copy(data, recv, 0, length);
			DataReceived?.Invoke(this, new DataReceivedEventArgs(recv));
		}
		private void AssignNativeSkizzeHidDevice(IntPtr handle)
		{
			Interop.RegisterAIBarRemovedNotify(handle, _OnDeviceRemoved);
			Interop.RegisterAIBarDataReceivedNotify(handle, _OnDataReceived);
			// NativeHandle is set only after both registrations have been requested.
			NativeHandle = handle;
		}

		public override string ToString()
		{
			return NativeHidDevicePath;
		}
		public override int GetHashCode()
		{
			// Hashes the device path, so two wrappers for the same path hash alike.
			return ToString().GetHashCode();
		}
		#region IDisposable Support
		private bool disposedValue = false; // 要检测冗余调用


		protected virtual void Dispose(bool disposing)
		{
			// The flag turns repeated calls into no-ops, so the native unregister runs once per
			// object.
			if (!disposedValue)
			{
				Interop.UnregisterAIBarRemovedNotify(NativeHandle);
				Interop.UnregisterAIBarDataReceivedNotify(NativeHandle);
				disposedValue = true;
			}
		}

		~AIBarDevice() => Dispose(false);

		// 添加此代码以正确实现可处置模式。
		public void Dispose()
		{
			// 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
			Dispose(true);
			// Suppressing finalization skips the finalizer's later pass through Dispose(false).
			GC.SuppressFinalize(this);
		}
		#endregion


	}
}
