/*
 * Owns a block of unmanaged memory from Marshal.AllocHGlobal, sized by a count or filled from a
 * byte array, and frees it with Marshal.FreeHGlobal on Dispose or, failing that, in the finalizer.
 * Ptr hands the address to native code, and Dump or DumpTo copy its bytes back into managed
 * arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace Galdetix.Helpers
{
    /// <summary>
    /// ポインタを破棄するクラス
    /// IDisposableインターフェースの実装
    /// </summary>
    public class SmartPtr : IDisposable
    {
        /// <summary>
        /// ポインタ
        /// </summary>
        private readonly IntPtr value = IntPtr.Zero;

        private readonly int size;

        private bool isDisposed;

        /// <summary>
        /// メモリ割り当て
        /// </summary>
        /// <param name="size">確保するサイズ</param>
        public SmartPtr(int size)
        {
            value = Marshal.AllocHGlobal(size);
            this.size = size;
        }

        /// <summary>
        /// A null array leaves Ptr at zero and Size at 0, so a later Dump returns null.
        /// </summary>
        public SmartPtr(byte[] initValue) : this(initValue, 0, initValue == null ? 0 : initValue.Length)
        {
        }

        public SmartPtr(byte[] initValue, int startIndex, int length)
        {
            if (initValue != null)
            {
                value = Marshal.AllocHGlobal(length);
                size = length;
                // startIndex and length pick the slice of initValue to copy; the block holds only
                // that slice.
                Marshal.Copy(initValue, startIndex, value, size);
            }
        }

        [Obsolete]
        public IntPtr Get()
        {
            return value;
        }

        public IntPtr Ptr
        {
            get { return value; }
        }

        public int Size
        {
            get { return size; }
        }

        public byte[] Dump()
        {
            return Dump(0, size);
        }

        /// <summary>
        /// startIndex is an offset into the unmanaged block; startIndex plus length must stay
        /// within Size.
        /// </summary>
        public byte[] Dump(int startIndex, int length)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }
            byte[] retval = new byte[length];
            Marshal.Copy(IntPtr.Add(value, startIndex), retval, 0, length);
            return retval;
        }

        [Obsolete]
        public void Dump(byte[] destination, int startIndex, int length)
        {
            DumpTo(destination, startIndex, length);
        }

        /// <summary>
        /// Copies from the start of the block; here startIndex is the offset in destination, not in
        /// the block.
        /// </summary>
        public void DumpTo(byte[] destination, int startIndex, int length)
        {
            Marshal.Copy(value, destination, startIndex, length);
        }

        /// <summary>
        /// IDisposableインターフェースを実装
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        ~SmartPtr()
        {
            Dispose(false);
        }

        /// <summary>
        /// IDisposableインターフェースを実装
        /// </summary>
        /// <param name="disposing">マネージ解附  
        /// 廚顱錙
        /// </param>
        private void Dispose(bool disposing)
        {
            // isDisposed makes a second call, from Dispose or the finalizer, free nothing more.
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
