/*
 * Owns one block of unmanaged memory from Marshal.AllocHGlobal, either allocated at a given size
 * or filled with a copy of a byte range. It exposes the block's address and size, copies bytes
 * back out with Dump or DumpTo, and frees the block once, on Dispose or finalization.
 */
namespace Galdetix.Helpers {
	using System;
	using System.Runtime.InteropServices;

	public class SmartPtr : IDisposable {
		private readonly IntPtr value = IntPtr.Zero;
		private readonly Int32 size;

		private Boolean isDisposed;

		public SmartPtr(Int32 size) {
			// AllocHGlobal does not zero the block, so its bytes are undefined until something
			// writes them.
			this.value = Marshal.AllocHGlobal(size);
			this.size = size;
		}

		/// <summary>
		/// A null array allocates nothing, leaving Ptr zero and Size 0, so Dump then returns null.
		/// </summary>
		public SmartPtr(Byte[] initValue) : this(initValue, 0, initValue == null ? 0 : initValue.Length) {
		}

		public SmartPtr(Byte[] initValue, Int32 startIndex, Int32 length) {
			if (initValue != null) {
				this.value = Marshal.AllocHGlobal(length);
				this.size = length;
				Marshal.Copy(initValue, startIndex, this.value, this.size);
			}
		}

		[Obsolete]
		public IntPtr Get() {
			return value;
		}

		public IntPtr Ptr {
			get {
				return value;
			}
		}

		public Int32 Size {
			get {
				return size;
			}
		}

		public Byte[] Dump() {
			return Dump(0, size);
		}

		/// <summary>
		/// Returns length bytes of the unmanaged block, starting at its byte startIndex.
		/// </summary>
		public Byte[] Dump(Int32 startIndex, Int32 length) {
			if (this.value == IntPtr.Zero) {
				return null;
			}
			Byte[] bytes = new Byte[length];
			Marshal.Copy(IntPtr.Add(this.value, startIndex), bytes, 0, length);
			return bytes;
		}

		[Obsolete]
		public void Dump(Byte[] destination, Int32 startIndex, Int32 length) {
			DumpTo(destination, startIndex, length);
		}

		public void DumpTo(Byte[] destination, Int32 startIndex, Int32 length) {
			// Unlike Dump, startIndex here indexes destination; reading starts at the block's
			// first byte.
			Marshal.Copy(this.value, destination, startIndex, length);
		}

		public void Dispose() {
			Dispose(true);
		}

		~SmartPtr() {
			Dispose(false);
		}

		void Dispose(Boolean disposing) {
			if (isDisposed)
				return;
			isDisposed = true;
			if (this.value != IntPtr.Zero) {
				Marshal.FreeHGlobal(value);
			}
		}
	}
}
