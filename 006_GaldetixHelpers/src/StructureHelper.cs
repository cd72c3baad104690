/*
 * Prints a struct's field layout and field values, and converts structs to and from byte arrays
 * through Marshal. The two printers walk nested fields without recursion, keeping per-depth state
 * in arrays sized by MAX_NESTED_LEVEL and moving level up and down. The byte converters call
 * Marshal once on a whole value unless its type is generic; a generic type is handled field by
 * field, recursing until each part can be marshalled. Array fields are accepted only with a single
 * MarshalAs ByValArray attribute, whose SizeConst sets how many elements are printed, written or
 * read.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Galdetix.Helpers
{
    public static class StructureHelper
    {
        /// <summary>
        /// Depth limit of the printers' state arrays; nesting deeper than this runs past their end
        /// and throws IndexOutOfRangeException.
        /// </summary>
        private const int MAX_NESTED_LEVEL = 256;

        public static void GetStructTree(Type type, Action<string> write)
        {
            if (write == null)
            {
                return;
            }
            // indexes[level] is a one-based position in fields[level], with 0 meaning no field of
            // that level is taken yet. types holds the types expanded from the root down to level.
            int[] indexes = new int[MAX_NESTED_LEVEL];
            FieldInfo[][] fields = new FieldInfo[MAX_NESTED_LEVEL][];
            Type[] types = new Type[MAX_NESTED_LEVEL];
            fields[0] = type.GetFields();
            types[0] = type;

            write($"{type.Name}\r\n");

            int level = 0;
            while (level >= 0)
            {
                // The step happens before the check, so each pass takes the next field, and a
                // level whose fields are used up pops back to its parent.
                indexes[level]++;

                if (indexes[level] <= fields[level].Length)
                {
                    Type fieldType = fields[level][indexes[level] - 1].FieldType;
                    // Arrays, jagged ones included, are expanded by their element type, so a
                    // Point[][] field lists the fields of Point.
                    while (fieldType.IsArray)
                    {
                        fieldType = fieldType.GetElementType();
                    }
                    // For each outer level, a bar is drawn while that level still has fields after
                    // its current one, and spaces once it is on its last; this joins siblings and
                    // ends the line under a last child. For example, with field 2 of 3 in progress
                    // at level 0, a level-1 line starts with "  |".
                    for (int i = 0; i < level; i++)
                    {
                        if (indexes[i] < fields[i].Length)
                        {
                            write("  |");
                        }
                        else
                        {
                            write("   ");
                        }
                    }
                    write($"  |--{fields[level][indexes[level] - 1].Name} - {fields[level][indexes[level] - 1].FieldType}\r\n");
                    // Static fields, and fields of a type already being expanded at this or an outer
                    // level, are printed but not expanded, so a type holding a field of its own type
                    // does not recurse forever.
                    if (!fieldType.IsPrimitive && !fields[level][indexes[level] - 1].IsStatic && Array.IndexOf(types, fieldType, 0, level + 1) < 0)
                    {
                        fields[level + 1] = fieldType.GetFields();
                        types[level + 1] = fieldType;
                        level++;
                    }
                }
                else
                {
                    // Clearing the slot lets the next expansion at this depth start from its first
                    // field; popping from level 0 ends the loop.
                    fields[level] = null;
                    indexes[level] = 0;
                    level--;
                }
            }
        }

        public static void GetStructValueString<T>(T structure, Action<string> write, string name = null) where T : struct
        {
            if (write == null)
            {
                return;
            }

            // Per depth: indexes is the next field, sizes is the SizeConst of an array field in
            // progress or 0, offsets is the flat element count reached in that array, values is
            // the object being walked, and names is its dotted path.
            int[] indexes = new int[MAX_NESTED_LEVEL];
            int[] sizes = new int[MAX_NESTED_LEVEL];
            int[] offsets = new int[MAX_NESTED_LEVEL];
            object[] values = new object[MAX_NESTED_LEVEL];
            FieldInfo[][] fields = new FieldInfo[MAX_NESTED_LEVEL][];
            string[] names = new string[MAX_NESTED_LEVEL];

            // An empty or null name gives paths that start with a dot, such as ".X=5    as
            // System.Int32".
            if (string.IsNullOrEmpty(name))
            {
                names[0] = "";
            }
            else
            {
                names[0] = name;
            }
            fields[0] = typeof(T).GetFields();
            values[0] = structure;

            int level = 0;
            while (level >= 0)
            {
                // A null reference has no leaves, so its level ends at once.
                if (values[level] == null || indexes[level] >= fields[level].Length)
                {
                    fields[level] = null;
                    indexes[level] = 0;
                    level--;
                    continue;
                }
                object value = values[level];
                // A primitive or enum is a leaf: it is written with its path and type, its level
                // is reset, and control returns to the parent.
                if (value.GetType().IsPrimitive || value.GetType().IsEnum)
                {
                    write($"{names[level]}={values[level]}    as {value.GetType()}\r\n");
                    offsets[level] = sizes[level] = indexes[level] = 0;
                    fields[level] = null;
                    level--;
                    continue;
                }
                FieldInfo field = fields[level][indexes[level]];
                if (!field.IsStatic)
                {
                    // The attribute is read only at an array's first element, while sizes is still
                    // 0. A missing, duplicate or non-ByValArray attribute throws
                    // CustomAttributeFormatException, and an array shorter than SizeConst throws
                    // ArgumentException; a SizeConst of 0 leaves sizes at 0, so the field falls to
                    // the plain-field branch below.
                    if (sizes[level] == 0 && field.FieldType.IsArray)
                    {
                        MarshalAsAttribute[] marshalAsAttributes = (MarshalAsAttribute[])field.GetCustomAttributes(typeof(MarshalAsAttribute), false);
                        if (field.FieldType.IsSerializable && marshalAsAttributes != null && marshalAsAttributes.Length == 1 && marshalAsAttributes[0].Value == UnmanagedType.ByValArray)
                        {
                            Array array = (Array)field.GetValue(value);
                            if (array != null && array.Length < marshalAsAttributes[0].SizeConst)
                            {
                                throw new ArgumentException();
                            }
                            sizes[level] = marshalAsAttributes[0].SizeConst;
                            offsets[level] = 0;
                        }
                        else
                        {
                            throw new CustomAttributeFormatException();
                        }
                    }

                    if (sizes[level] > 0)
                    {
                        fields[level + 1] = field.FieldType.GetElementType().GetFields();
                        int offset = offsets[level];

                        Array array = (Array)field.GetValue(value);
                        if (array != null)
                        {
                            int[] indices = new int[array.Rank];

                            // The flat offset is split into indices with the last dimension
                            // changing fastest: for a [2,3] array, offset 4 gives [1][1], since 4
                            // % 3 = 1, then 4 / 3 = 1 and 1 % 2 = 1.
                            for (int i = array.Rank; i > 0; i--)
                            {
                                indices[i - 1] = offset % array.GetLength(i - 1);
                                offset /= array.GetLength(i - 1);
                            }

                            values[level + 1] = array.GetValue(indices);

                            string indexText = "";
                            for (int i = 0; i < array.Rank; i++)
                            {
                                indexText += $"[{indices[i]}]";
                            }
                            names[level + 1] = $"{names[level]}.{field.Name}{indexText}";
                        }
                        else
                        {
                            // A null array still yields SizeConst passes, each over a fresh
                            // default element named without an index.
                            values[level + 1] = Activator.CreateInstance(field.FieldType.GetElementType());
                            names[level + 1] = $"{names[level]}.{field.Name}";
                        }
                    }
                    else
                    {
                        // A plain field becomes the next level, walked by its field type's public
                        // fields against the value it currently holds.
                        fields[level + 1] = field.FieldType.GetFields();
                        values[level + 1] = field.GetValue(value);
                        names[level + 1] = $"{names[level]}.{field.Name}";
                    }
                }
                // Inside an array the field index moves on only after SizeConst element passes:
                // with SizeConst 3 the offsets go 0, 1, 2, and on reaching 3 both offset and size
                // reset and the next field is taken.
                if (sizes[level] > 0)
                {
                    offsets[level]++;
                    if (offsets[level] == sizes[level])
                    {
                        offsets[level] = sizes[level] = 0;
                        indexes[level] += 1;
                    }
                }
                else
                {
                    indexes[level] += 1;
                }
                // Only an instance field set up a next level; a static one is skipped in place.
                if (!field.IsStatic)
                {
                    level++;
                }
            }
        }

        #region serialize

        /// <summary>
        /// Marshals the whole struct into an unmanaged block of Marshal.SizeOf bytes and copies it
        /// out; the block is freed in finally even when marshalling throws.
        /// </summary>
        public static byte[] StructureToBytesLite<T>(T structure) where T : struct
        {
            int sSize = Marshal.SizeOf(structure);
            byte[] result = new byte[sSize];
            IntPtr p = Marshal.AllocHGlobal(sSize);
            try
            {
                // false: the block is newly allocated, so there is no earlier content to release.
                Marshal.StructureToPtr(structure, p, false);
                Marshal.Copy(p, result, 0, sSize);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return result;
        }

        /// <summary>
        /// Sizes the buffer with Marshal.SizeOf of the whole struct and lets the recursive overload
        /// fill it from offset 0, moving index past each part written.
        /// </summary>
        public static byte[] StructureToBytes<T>(T structure) where T : struct
        {
            int sSize = Marshal.SizeOf(structure);
            byte[] bytes = new byte[sSize];
            int index = 0;
            StructureToBytes(structure, bytes, ref index);
            return bytes;
        }

        /// <summary>
        /// Non-generic values are marshalled as one block at index. Generic types are split into
        /// their instance fields in the order GetFields returns them, each written right after the
        /// previous one, so there is no gap between parts.
        /// </summary>
        private static void StructureToBytes(object structure, byte[] bytes, ref int index)
        {
            Type type = structure.GetType();
            if (type.IsGenericType)
            {
                FieldInfo[] members = type.GetFields();
                foreach (FieldInfo member in members)
                {
                    if (!member.IsStatic)
                    {
                        if (member.FieldType.IsArray)
                        {
                            MarshalAsAttribute[] marshalAsAttributes = (MarshalAsAttribute[])member.GetCustomAttributes(typeof(MarshalAsAttribute), false);
                            if (member.FieldType.IsSerializable && marshalAsAttributes != null && marshalAsAttributes.Length == 1 && marshalAsAttributes[0].Value == UnmanagedType.ByValArray)
                            {
                                Array array = (Array)member.GetValue(structure);
                                if (array != null && array.Length < marshalAsAttributes[0].SizeConst)
                                {
                                    throw new ArgumentException();
                                }
                                // A null array is written as SizeConst default elements.
                                if (array == null)
                                {
                                    array = Array.CreateInstance(member.FieldType.GetElementType(), marshalAsAttributes[0].SizeConst);
                                }
                                int[] indices = new int[array.Rank];
                                // Steps through the first SizeConst elements with the first index
                                // changing fastest and stops once every index has wrapped around.
                                for (int count = 0; count < marshalAsAttributes[0].SizeConst && indices[indices.Length - 1] < array.GetLength(indices.Length - 1); count++)
                                {
                                    object value = array.GetValue(indices);
                                    StructureToBytes(value, bytes, ref index);
                                    int i = 0;
                                    for (; i < indices.Length; i++)
                                    {
                                        indices[i]++;
                                        if (indices[i] < array.GetLength(i))
                                        {
                                            break;
                                        }
                                        indices[i] = 0;
                                    }
                                    if (i == indices.Length)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                throw new CustomAttributeFormatException();
                            }
                        }
                        else
                        {
                            // A non-array field goes through the same recursion, so a nested
                            // generic struct is split again and anything else is marshalled whole;
                            // a bool, for one, takes 4 bytes because Marshal sizes it as a 4-byte
                            // BOOL.
                            StructureToBytes(member.GetValue(structure), bytes, ref index);
                        }
                    }
                }
            }
            else
            {
                int sSize = Marshal.SizeOf(structure);

                IntPtr p = Marshal.AllocHGlobal(sSize);
                try
                {
                    Marshal.StructureToPtr(structure, p, false);
                    Marshal.Copy(p, bytes, index, sSize);
                    index += sSize;
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads one struct from the start of bytes in a single Marshal step; bytes past
        /// Marshal.SizeOf are ignored, and a null or shorter buffer throws NullReferenceException.
        /// </summary>
        public static T BytesToStructureLite<T>(byte[] bytes) where T : struct
        {
            T structure = new T();
            int sSize = Marshal.SizeOf(structure);
            if (bytes == null || sSize > bytes.Length)
            {
                throw new NullReferenceException();
            }
            IntPtr pBytes = Marshal.AllocHGlobal(sSize);
            try
            {
                Marshal.Copy(bytes, 0, pBytes, sSize);
                structure = (T)Marshal.PtrToStructure(pBytes, structure.GetType());
            }
            finally
            {
                Marshal.FreeHGlobal(pBytes);
            }
            return structure;
        }

        /// <summary>
        /// Reads from offset 0, walking fields in the same order StructureToBytes writes them.
        /// </summary>
        public static T BytesToStructure<T>(byte[] bytes) where T : struct
        {
            int index = 0;
            return (T)BytesToStructure(bytes, ref index, typeof(T));
        }

        private static object BytesToStructure(byte[] bytes, ref int index, Type type)
        {
            // The instance is boxed in an object, so FieldInfo.SetValue below changes this box in
            // place, and the filled box is what gets returned.
            object structure = Activator.CreateInstance(type);

            if (type.IsGenericType)
            {
                FieldInfo[] members = type.GetFields();
                foreach (FieldInfo member in members)
                {
                    if (!member.IsStatic)
                    {
                        if (member.FieldType.IsArray)
                        {
                            MarshalAsAttribute[] marshalAsAttributes = (MarshalAsAttribute[])member.GetCustomAttributes(typeof(MarshalAsAttribute), false);
                            if (member.FieldType.IsSerializable && marshalAsAttributes != null && marshalAsAttributes.Length == 1 && marshalAsAttributes[0].Value == UnmanagedType.ByValArray)
                            {
                                int length = marshalAsAttributes[0].SizeConst;
                                // The array is built with every dimension 1 except the last, which
                                // is SizeConst, and filled along that last dimension: rank 2 with
                                // SizeConst 4 gives a [1,4] array read into [0,0] through [0,3].
                                object[] lengths = new object[member.FieldType.GetArrayRank()];
                                for (int i = 0; i < lengths.Length - 1; i++)
                                {
                                    lengths[i] = 1;
                                }
                                lengths[lengths.Length - 1] = length;
                                Array array = (Array)Activator.CreateInstance(member.FieldType, lengths);

                                int[] indices = new int[member.FieldType.GetArrayRank()];
                                for (int i = 0; i < indices.Length; i++)
                                {
                                    indices[i] = 0;
                                }

                                for (int i = 0; i < length; i++)
                                {
                                    // Each element is read by the same recursion with the element
                                    // type, so index moves on by that element's full size.
                                    object value = BytesToStructure(bytes, ref index, member.FieldType.GetElementType());
                                    indices[indices.Length - 1] = i;
                                    array.SetValue(value, indices);
                                }
                                member.SetValue(structure, array);
                            }
                            else
                            {
                                throw new CustomAttributeFormatException();
                            }
                        }
                        else
                        {
                            member.SetValue(structure, BytesToStructure(bytes, ref index, member.FieldType));
                        }
                    }
                }
            }
            else
            {
                int sSize = Marshal.SizeOf(structure);
                // Throws NullReferenceException for a null buffer or one smaller than a single
                // block of this type.
                if (bytes == null || sSize > bytes.Length)
                {
                    throw new NullReferenceException();
                }
                IntPtr pBytes = Marshal.AllocHGlobal(sSize);
                try
                {
                    Marshal.Copy(bytes, index, pBytes, sSize);
                    structure = Marshal.PtrToStructure(pBytes, structure.GetType());
                    // index moves past the block so the next field is read from the following
                    // bytes.
                    index += sSize;
                }
                finally
                {
                    Marshal.FreeHGlobal(pBytes);
                }
            }
            return structure;
        }

    }
}
