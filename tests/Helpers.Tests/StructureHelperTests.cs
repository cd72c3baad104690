/*
 * Tests StructureHelper's conversion of sequential, 1-byte-packed structs to bytes and back, and
 * its text descriptions of their layout and values. The Lite and full conversions give the same
 * bytes for a plain struct. A generic struct is converted field by field, and its fixed arrays are
 * truncated, zero-filled or refused depending on their length. GetStructTree lists field names and
 * types, indenting each nesting level. GetStructValueString writes one line per primitive or enum
 * leaf, prefixed with its dotted path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Galdetix.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class StructureHelperTests
    {
        public enum State : byte { Off, On }

        /// <summary>
        /// Pack = 1 leaves no padding, so Plain takes exactly 1 + 2 × 2 + 4 + 1 = 10 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Inner
        {
            public int X;
            public State S;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Plain
        {
            public const int Version = 1;
            public byte A;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public short[] B;
            public Inner C;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Generic<T> where T : struct
        {
            public T Value;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public T[] Items;
            public byte Tail;
        }

        public struct Labelled
        {
            public string Name;
            public byte A;
        }

        public class Node
        {
            public int Value;
            public Node Next;
        }

        private static readonly Plain plain = new Plain { A = 9, B = new short[] { 1, -2 }, C = new Inner { X = 0x01020304, S = State.On } };

        /// <summary>
        /// All values are little-endian: A = 9, B as 01 00 and FE FF (-2), X = 0x01020304 as 04 03
        /// 02 01, and S = On as 1.
        /// </summary>
        private static readonly byte[] plainBytes = { 9, 1, 0, 0xFE, 0xFF, 4, 3, 2, 1, 1 };

        [Fact]
        public void PlainStructRoundTripsThroughBytesBothWays()
        {
            Assert.Equal(plainBytes, StructureHelper.StructureToBytesLite(plain));
            Assert.Equal(plainBytes, StructureHelper.StructureToBytes(plain));

            var back = StructureHelper.BytesToStructureLite<Plain>(plainBytes);
            Assert.Equal(new short[] { 1, -2 }, back.B);
            Assert.Equal(0x01020304, back.C.X);
            Assert.Equal(State.On, StructureHelper.BytesToStructure<Plain>(plainBytes).C.S);
            // Three bytes are fewer than the 10 that Plain needs, and the Lite reader surfaces
            // this as a NullReferenceException.
            Assert.Throws<NullReferenceException>(() => StructureHelper.BytesToStructureLite<Plain>(new byte[3]));
        }

        [Fact]
        public void GenericStructIsTakenApartFieldByField()
        {
            var value = new Generic<ushort> { Value = 0x1122, Items = new ushort[] { 1, 2, 3 }, Tail = 7 };
            var bytes = StructureHelper.StructureToBytes(value);
            // Value 0x1122 comes low byte first, followed by three 2-byte items and the tail byte,
            // 9 bytes in all.
            Assert.Equal(new byte[] { 0x22, 0x11, 1, 0, 2, 0, 3, 0, 7 }, bytes);

            var back = StructureHelper.BytesToStructure<Generic<ushort>>(bytes);
            Assert.Equal(0x1122, back.Value);
            Assert.Equal(new ushort[] { 1, 2, 3 }, back.Items);
            Assert.Equal(7, back.Tail);

            // An array longer than SizeConst 3 is cut to three items and gives the same bytes.
            value.Items = new ushort[] { 1, 2, 3, 4 };
            Assert.Equal(bytes, StructureHelper.StructureToBytes(value));
            value.Items = null;
            // A null array is written as zeros in all three slots.
            Assert.Equal(new byte[] { 0x22, 0x11, 0, 0, 0, 0, 0, 0, 7 }, StructureHelper.StructureToBytes(value));
            value.Items = new ushort[2];
            // A shorter array that is not null is refused rather than padded.
            Assert.Throws<ArgumentException>(() => StructureHelper.StructureToBytes(value));
        }

        [Fact]
        public void TreeAndValueTextWalkNestedFieldsAndArrays()
        {
            var tree = new StringBuilder();
            StructureHelper.GetStructTree(typeof(Plain), s => tree.Append(s));
            // The constant Version appears in the tree, though it gets no value line below; the
            // fields of the nested C follow later with deeper indentation.
            Assert.StartsWith("Plain\r\n  |--Version - System.Int32\r\n  |--A - System.Byte\r\n  |--B - System.Int16[]\r\n  |--C - ", tree.ToString());
            Assert.Contains("     |--X - System.Int32\r\n", tree.ToString());

            var text = new StringBuilder();
            StructureHelper.GetStructValueString(plain, s => text.Append(s), "p");
            // Each leaf line is path=value, then four spaces, "as" and the type's full name. Array
            // items get an index, and the enum prints by name.
            Assert.Equal(
                "p.A=9    as System.Byte\r\n" +
                "p.B[0]=1    as System.Int16\r\n" +
                "p.B[1]=-2    as System.Int16\r\n" +
                "p.C.X=16909060    as System.Int32\r\n" +
                "p.C.S=On    as " + typeof(State) + "\r\n",
                text.ToString());

            // a string and a null reference have no primitive leaves
            foreach (var name in new[] { null, "x" })
            {
                text.Clear();
                StructureHelper.GetStructValueString(new Labelled { Name = name, A = 5 }, s => text.Append(s), "l");
                Assert.Equal("l.A=5    as System.Byte\r\n", text.ToString());
            }

            // a field of the type being walked is listed, not walked again
            tree.Clear();
            StructureHelper.GetStructTree(typeof(Node), s => tree.Append(s));
            Assert.Equal("Node\r\n  |--Value - System.Int32\r\n  |--Next - " + typeof(Node) + "\r\n", tree.ToString());
        }
    }
}
