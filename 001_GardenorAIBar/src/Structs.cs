using System;
using System.Runtime.InteropServices;

namespace Gardenor.AIBar
{
	/// <summary>
	/// Consolidate the multiple HidReportTouchInputType and report touch input
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct HidReportTouch
	{
		/// <summary>
		/// Bits of Single Touch data:2bits representation of the finger state，1bit representation of touch event occurred，1bit representation of multiple touch event occurred，4bits representation of touch gesture, 8 bits representation of other states.
		/// 0x00=Touch up,0x01=Touch down, 0x02=Touch move, 0x04=Pen, 0x08=has event, 0x10=multiple status,0x20=gesture type
		/// </summary>
		public byte Status;
		/// <summary>
		/// The x coordinate of the finger on the touch screen
		/// </summary>
		public UInt16 X;
		/// <summary>
		/// The y coordinate of the finger on the touch screen
		/// </summary>
		public  UInt16 Y;
		/// <summary>
		/// The touch width of the finger on the touch screen(range:0 to 32767)
		/// </summary>
		public  UInt16 Width;
		/// <summary>
		/// The touch height of the finger on the touch screen(range:0 to 32767)
		/// </summary>
		public  UInt16 Height;
		/// <summary>
		/// Reserved
		/// </summary>
		public UInt16 Reserved;
	};

	/// <summary>
	/// Pack = 1 removes padding, so the size is 1 + 2 * 11 + 2 = 25 bytes, each HidReportTouch
	/// being 1 + 5 * 2 = 11 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct HidReportHhCustom0Data
	{
		//frame base status，0x04=Completed(A frame has been completely reported)，0x40=Valid(during the scanning of infrared light curtains)
		public byte FrameStatus;
		/// <summary>
		/// Exactly two touch entries are always marshalled, whether or not both hold data.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray,SizeConst = 2)]
		public HidReportTouch[] Touch;
		public UInt16 ScanTime;
	};

	/// <summary>
	/// With the leading report id the packet is 26 bytes, the length DataReceivedEventArgs and
	/// OnDataReceived require.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct HidReportHhCustom0Packet
	{
		/// <summary>
		/// This byte comes first, ahead of the touch frame.
		/// </summary>
		public byte ReportId;
		//Max Count = 2
		public HidReportHhCustom0Data TouchFrame;
	}

	public enum RawDataType
	{
		RawDataMotion,
		RawDataKey,
		RawDataTip
	};





}
