/*
 * Owns one block of unmanaged memory from Marshal.AllocHGlobal and releases it with FreeHGlobal at
 * most once, on Dispose or in the finalizer. The byte[] constructors copy data into a new block;
 * Dump and DumpTo copy it back out.
 */
using System;
using System.Runtime.InteropServices;

namespace Galdetix.Helpers
{
    public class SmartPtr : IDisposable
    {
        private readonly int size;
        private readonly IntPtr value = IntPtr.Zero;

        private bool isDisposed;

        public SmartPtr(int size)
        {
            value = Marshal.AllocHGlobal(size);
            this.size = size;
        }

        /// <summary>
        /// A null array allocates nothing: Ptr stays IntPtr.Zero, Size stays 0 and Dump returns
        /// null.
        /// </summary>
        public SmartPtr(byte[] initValue)
            : this(initValue, 0, initValue == null ? 0 : initValue.Length)
        {
        }

        /// <summary>
        /// Copies length bytes of initValue starting at startIndex; for example, startIndex 2 and
        /// length 3 copy initValue[2] through initValue[4].
        /// </summary>
        public SmartPtr(byte[] initValue, int startIndex, int length)
        {
            if (initValue != null)
            {
                value = Marshal.AllocHGlobal(length);
                size = length;
                Marshal.Copy(initValue, startIndex, value, size);
            }
        }

        [Obsolete]
        public IntPtr Get() { return value; }

        public IntPtr Ptr { get { return value; } }

        public int Size { get { return size; } }

        public byte[] Dump()
        {
            return Dump(0, size);
        }

        /// <summary>
        /// Returns length bytes of the unmanaged buffer, starting at its byte startIndex.
        /// </summary>
        public byte[] Dump(int startIndex, int length)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }
            var bytes = new byte[length];
            Marshal.Copy(IntPtr.Add(value, startIndex), bytes, 0, length);
            return bytes;
        }

        [Obsolete]
        public void Dump(byte[] destination, int startIndex, int length)
        {
            DumpTo(destination, startIndex, length);
        }

        /// <summary>
        /// startIndex is the offset in destination; the copy always starts at the beginning of the
        /// unmanaged block.
        /// </summary>
        public void DumpTo(byte[] destination, int startIndex, int length)
        {
            Marshal.Copy(value, destination, startIndex, length);
        }

        /// <summary>
        /// GC.SuppressFinalize is not called, so the finalizer still runs later and returns at the
        /// isDisposed check.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        ~SmartPtr()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;

            if (value != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(value);
            }
        }
    }
}
