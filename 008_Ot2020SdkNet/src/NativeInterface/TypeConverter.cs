/*
 * Converts SDK enum values to the byte codes passed to the native Invoker functions, and converts
 * those codes back again. It also wraps strings and callbacks as unmanaged pointers. Three lookup
 * dictionaries are built once at type initialisation and only read afterwards. Forward lookups
 * return 0 for an unmapped key, while reverse lookups scan the map and throw for an unknown byte.
 * MarshalString owns an unmanaged copy of a string and frees it on Dispose or on finalization.
 */
using Ot2020.Sdk.Net.Types;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ot2020.Sdk.Net.NativeInterface
{
    public static class TypeConverter
    {
        /// <summary>
        /// Codes are not consecutive: 9 and 10 are unused. No reverse conversion exists for this
        /// map.
        /// </summary>
        private static Dictionary<Types.InterfaceId, byte> createInterfaceId()
        {
            return new Dictionary<Types.InterfaceId, byte>
            {
                {Types.InterfaceId.Root, 1},
                {Types.InterfaceId.DataHolder, 2},
                {Types.InterfaceId.Storage, 3},
                {Types.InterfaceId.ImageCollector, 4},
                {Types.InterfaceId.TouchProcessor, 5},
                {Types.InterfaceId.SwapableMemory, 6},
                {Types.InterfaceId.Cross0, 7},
                {Types.InterfaceId.Cross1, 8},
                {Types.InterfaceId.Pollable, 11},
                {Types.InterfaceId.PollingForwarder, 12},
            };
        }

        /// <summary>
        /// Unknown maps to 0, so an unmapped key and Unknown both convert to 0, and a byte 0
        /// converts back to Unknown.
        /// </summary>
        private static Dictionary<Types.PollingDataType, byte> createPollingDataType()
        {
            return new Dictionary<Types.PollingDataType, byte>
            {
                {Types.PollingDataType.Unknown, 0},
                {Types.PollingDataType.Image, 1},
                {Types.PollingDataType.SoundWave, 2},
            };
        }

        private static Dictionary<Types.ByteOrder, byte> createByteOrder()
        {
            return new Dictionary<Types.ByteOrder, byte>
            {
                {Types.ByteOrder.Unknown, 0},
                {Types.ByteOrder.LittleEndian, 1},
                {Types.ByteOrder.BigEndian, 2},
            };
        }

        /// <summary>
        /// Static readonly fields are initialised in textual order at type initialisation; the
        /// dictionaries are never modified afterwards.
        /// </summary>
        private static readonly Dictionary<Types.InterfaceId, byte> interfaceId = createInterfaceId();

        private static readonly Dictionary<Types.PollingDataType, byte> pollingDataType = createPollingDataType();

        private static readonly Dictionary<Types.ByteOrder, byte> byteOrder = createByteOrder();

        /// <summary>
        /// The pointer stays valid only while value is reachable, so the caller must keep the
        /// delegate alive for as long as native code may call it, as EnumerateDevices does with
        /// GC.KeepAlive.
        /// </summary>
        internal static nint DeviceCallbackToPtr(DeviceCallback value)
        {
            return Marshal.GetFunctionPointerForDelegate((Delegate)value);
        }

        /// <summary>
        /// Owns the unmanaged string memory for its own lifetime; the pointer is valid only until
        /// disposal.
        /// </summary>
        public class MarshalString : IDisposable
        {
            private readonly nint ptr;

            public MarshalString(string str)
            {
                // Copies str with a null terminator in the platform default encoding; a null str
                // gives IntPtr.Zero, which Dispose checks for.
                ptr = Marshal.StringToHGlobalAuto(str);
            }

            /// <summary>
            /// Returns the same address every time; it must not be used after Dispose.
            /// </summary>
            public nint GetPtr()
            {
                return ptr;
            }

            #region IDisposable Support

            /// <summary>
            /// Set after the first release, so later Dispose calls and the finalizer do not free
            /// the memory twice.
            /// </summary>
            private bool disposedValue = false; // 偵測多餘的呼叫

            /// <summary>
            /// Frees the memory if Dispose was never called; once it has been, the disposedValue
            /// flag makes this a no-op.
            /// </summary>
            ~MarshalString()
            {
                Dispose(false);
            }

            /// <summary>
            /// Both the Dispose and finalizer paths free the same unmanaged block; disposing does
            /// not change what happens.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }

                    disposedValue = true;
                }
            }

            // 加入這個程式碼的目的在正確實作可處置的模式。
            public void Dispose()
            {
                // 否 changev 這個程式碼在此譯版編輯。請將清除程式碼放入上方的 Dispose(bool disposing)。
                Dispose(true);
            }

            #endregion IDisposable Support
        }

        /// <summary>
        /// StringToPtr
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static MarshalString StringToPtr(string value)
        {
            // Returns a disposable owner, so wrap it in using and keep it alive until the native
            // call that reads the pointer returns.
            return new MarshalString(value);
        }

        /// <summary>
        /// Returns 0 for a key missing from the map; 0 is not one of the mapped codes.
        /// </summary>
        internal static byte InterfaceId(Types.InterfaceId key)
        {
            if (interfaceId.TryGetValue(key, out var r)) return r;
            return 0;
        }

        /// <summary>
        /// Unlike InterfaceId, 0 here is also Unknown's real code.
        /// </summary>
        internal static byte PollingDataType(Types.PollingDataType key)
        {
            if (pollingDataType.TryGetValue(key, out var r)) return r;
            return 0;
        }

        /// <summary>
        /// Linear scan over the three entries: 1 gives Image, 0 gives Unknown, and 5 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static Types.PollingDataType PollingDataType(this byte value)
        {
            foreach (var kv in pollingDataType)
                if (kv.Value == value)
                    return kv.Key;

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// A key missing from the map returns 0, the same as Unknown.
        /// </summary>
        internal static byte ByteOrder(Types.ByteOrder key)
        {
            if (byteOrder.TryGetValue(key, out var r)) return r;
            return 0;
        }

        /// <summary>
        /// Scans like PollingDataType: 2 gives BigEndian, and any byte above 2 throws.
        /// </summary>
        internal static Types.ByteOrder ByteOrder(this byte value)
        {
            foreach (var kv in byteOrder)
                if (kv.Value == value)
                    return kv.Key;

            throw new ArgumentOutOfRangeException();
        }
    }
}
