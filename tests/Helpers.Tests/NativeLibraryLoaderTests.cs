/*
 * Tests NativeLibraryLoader.Assign, which fills static delegate fields marked UnmanagedDll with
 * functions exported by a named native library. It also covers the SmartPtr unmanaged buffer and
 * the Crc32 routine. A field binds to its EntryPoint when one is given, and otherwise to its own
 * field name. When the library or an export is missing, Assign throws and leaves the type's fields
 * unbound. The binding test needs a native HelpersTest library that exports the functions named
 * here.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Galdetix.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class NativeLibraryLoaderTests
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int BinaryInvoker(int a, int b);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int UnaryInvoker(int a);

        public static class Bound
        {
            [UnmanagedDll(EntryPoint = "HelpersTestAdd")]
            public static readonly BinaryInvoker Add;

            /// <summary>
            /// With no EntryPoint, the field name itself is the export that is looked up.
            /// </summary>
            [UnmanagedDll]
            public static readonly BinaryInvoker HelpersTestMultiply;

            [UnmanagedDll(EntryPoint = "HelpersTestNegate")]
            public static readonly UnaryInvoker Negate;
        }

        public static class Missing
        {
            [UnmanagedDll(EntryPoint = "HelpersTestAdd")]
            public static readonly BinaryInvoker Add;

            [UnmanagedDll(EntryPoint = "HelpersTestAbsent")]
            public static readonly BinaryInvoker Absent;
        }

        [Fact]
        public void AssignBindsByEntryPointFieldNameAndAnsiSuffix()
        {
            NativeLibraryLoader.Assign(typeof(Bound), "HelpersTest");

            Assert.Equal(5, Bound.Add(2, 3));
            Assert.Equal(6, Bound.HelpersTestMultiply(2, 3));
            Assert.Equal(-4, Bound.Negate(4));
        }

        [Fact]
        public void AssignFailsOnAMissingLibraryOrEntryPointAndUnbindsWhatItBound()
        {
            Assert.Throws<DllNotFoundException>(() => NativeLibraryLoader.Assign(typeof(Missing), "NoSuchLibrary"));
            // HelpersTestAdd exists in this library, yet Add stays null because Absent fails:
            // whatever Assign bound before the failure is unbound again.
            Assert.Throws<EntryPointNotFoundException>(() => NativeLibraryLoader.Assign(typeof(Missing), "HelpersTest"));
            Assert.Null(Missing.Add);
        }

        [Fact]
        public void SmartPtrCopiesASliceAndDumpsIt()
        {
            // Copies 3 bytes starting at index 1 of the array, so the buffer holds 2, 3, 4.
            using (var ptr = new SmartPtr(new byte[] { 1, 2, 3, 4, 5 }, 1, 3))
            {
                Assert.Equal(3, ptr.Size);
                Assert.Equal(new byte[] { 2, 3, 4 }, ptr.Dump());
                Assert.Equal(new byte[] { 2, 3 }, ptr.Dump(0, 2));
                Assert.Equal(new byte[] { 3, 4 }, ptr.Dump(1, 2));
                var destination = new byte[5];
                // Copies three bytes into destination starting at index 2, leaving bytes 0 and 1
                // untouched.
                ptr.DumpTo(destination, 2, 3);
                Assert.Equal(new byte[] { 0, 0, 2, 3, 4 }, destination);
            }
            using (var empty = new SmartPtr(null))
            {
                Assert.Equal(IntPtr.Zero, empty.Ptr);
                Assert.Null(empty.Dump());
            }
        }

        [Fact]
        public void Crc32FromAZeroRegisterIsTheStandardCrc32()
        {
            // 0xCBF43926 is the well-known CRC-32 check value for the ASCII digits 1 to 9, so a
            // zero starting register gives plain CRC-32.
            Assert.Equal(0xCBF43926u, Crc.Crc32(0, Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
