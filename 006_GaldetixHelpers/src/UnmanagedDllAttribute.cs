/*
 * Marks a static delegate field for NativeLibraryLoader.Assign; an empty EntryPoint means the
 * field's name is used as the symbol.
 */
using System;

namespace Galdetix.Helpers
{
    [AttributeUsage(AttributeTargets.Field)]
    public class UnmanagedDllAttribute : Attribute
    {
        public string EntryPoint;

        public UnmanagedDllAttribute() {
            EntryPoint = string.Empty;
        }
    }
}
