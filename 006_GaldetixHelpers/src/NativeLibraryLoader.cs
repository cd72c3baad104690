/*
 * Fills the static delegate fields of a type with function pointers from a native library loaded
 * at run time. Assign picks a loader by Environment.OSVersion.Platform and hands it to
 * AssignFromLibrary. AssignFromLibrary loads the library, resolves each marked field's symbol
 * through the loader and stores a delegate of the field's type. Each loader tries the name as
 * given, then under a folder named for the machine architecture, and each attempt falls back to
 * the directory of the assembly returned by Assembly.GetCallingAssembly. The library handle is
 * freed when no field was assigned or a step fails; otherwise the library stays loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Galdetix.Helpers
{
    public static class NativeLibraryLoader
    {
        /// <summary>
        /// Each implementation holds at most one library handle; GetSymbol returns null until Load
        /// succeeds.
        /// </summary>
        private interface DynamicLibraryLoader
        {
            bool Load(string libName);
            void Free();
            Delegate GetSymbol(string symbolName, Type t);
        }

        private class WindowsDllLoader : DynamicLibraryLoader
        {
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr LoadLibrary(string path);
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr FreeLibrary(IntPtr library);
            [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr GetProcAddress(IntPtr library, string funcName);

            /// <summary>
            /// Read once from the process's PROCESSOR_ARCHITECTURE environment variable and used as
            /// a subfolder name for the second load attempt.
            /// </summary>
            private static readonly string Architecture = GetArchitecture();

            /// <summary>
            /// Null until a load succeeds; Free resets it, so a second Free does nothing.
            /// </summary>
            private IntPtr? handle = default(IntPtr?);

            /// <summary>
            /// Appends ".dll" unless the name already ends with it in any letter case. It then
            /// tries that name and, failing that, the bare file name under the architecture folder.
            /// Example: "foo" becomes "foo.dll", then "AMD64\foo.dll" when the variable holds
            /// AMD64.
            /// </summary>
            public bool Load(string libName)
            {
                if (libName == null)
                {
                    return false;
                }

                var dll = libName.ToLower().EndsWith(".dll")
                          ? libName
                          : string.Format("{0}.dll", libName);
                if (!LoadFile(dll))
                {
                    // Only the file name is kept, so any folder in libName is dropped for this
                    // attempt.
                    var path = Path.Combine(Architecture, Path.GetFileName(dll));
                    if (!LoadFile(path))
                    {
                        return false;
                    }
                }
                return true;
            }

            public void Free()
            {
                if (handle.HasValue) {
                    FreeLibrary(handle.Value);
                    handle = default(IntPtr?);
                }
            }

            /// <summary>
            /// Returns null both when no library is loaded and when the symbol is missing;
            /// AssignFromLibrary treats null as its cue to try suffixed names.
            /// </summary>
            public Delegate GetSymbol(string symbolName, Type t)
            {
                if (!handle.HasValue)
                {
                    return null;
                }

                var symbol = GetProcAddress(handle.Value, symbolName);

                return symbol == IntPtr.Zero
                           ? null
                           : Marshal.GetDelegateForFunctionPointer(symbol, t);
            }

            private static string GetArchitecture()
            {
                return Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Process);
            }

            /// <summary>
            /// LoadLibrary is tried first with the name as given, so the system search order
            /// applies; the name is then retried joined to the assembly's directory. Only a
            /// successful handle is stored.
            /// </summary>
            private bool LoadFile(string fileName)
            {
                var h = LoadLibrary(fileName);

                if (h == IntPtr.Zero)
                {
                    var p = Assembly.GetCallingAssembly().Location;
                    var path = Path.Combine(Path.GetDirectoryName(p), fileName);
                    h = LoadLibrary(path);
                    if (h == IntPtr.Zero)
                    {
                        return false;
                    }
                }

                handle = h;

                return true;
            }
        }

        private class UnixSharedLibraryLoader : DynamicLibraryLoader
        {
            /// <summary>
            /// Flags for dlopen's mode argument; only Lazy, which defers resolving function
            /// references until they are first called, is passed.
            /// </summary>
            private class Rtld
            {
                public const int Lazy = 0x0001;
                public const int Now = 0x0002;
                public const int BindingMask = 0x0003;
                public const int Noload = 0x0004;
                public const int Deepbind = 0x0008;
            }

            [DllImport("dl")]
            private static extern IntPtr dlopen(string fileName, int mode);
            [DllImport("dl")]
            private static extern IntPtr dlsym(IntPtr handle, string name);
            [DllImport("dl")]
            private static extern void dlclose(IntPtr handle);

            /// <summary>
            /// Computed once per process by running uname -i, before Load first uses it.
            /// </summary>
            private static readonly string Architecture = GetArchitecture();

            private IntPtr? handle = default(IntPtr?);

            public bool Load(string libName)
            {
                if (libName == null)
                {
                    return false;
                }

                // Names not ending in ".so" become "lib<name>.so", the usual Unix naming, so
                // callers can pass a bare name such as "foo"; a folder in the name is kept.
                var file = libName;
                // Example: "native/foo" becomes "native/libfoo.so", and "foo" has an empty folder,
                // so it becomes just "libfoo.so".
                if (!libName.EndsWith(".so"))
                {
                    file = Path.Combine(Path.GetDirectoryName(libName), string.Format("lib{0}.so", Path.GetFileName(libName)));
                }
                if (!LoadFile(file))
                {
                    // Same architecture-folder fallback as on Windows, with the uname output as
                    // the folder name.
                    var path = Path.Combine(Architecture, Path.GetFileName(file));
                    if (!LoadFile(path))
                    {
                        return false;
                    }
                }

                return true;
            }

            public void Free()
            {
                if (handle.HasValue)
                {
                    dlclose(handle.Value);
                    handle = default(IntPtr?);
                }
            }

            public Delegate GetSymbol(string symbolName, Type t)
            {
                if (!handle.HasValue)
                {
                    return null;
                }

                var symbol = dlsym(handle.Value, symbolName);

                return symbol == IntPtr.Zero
                           ? null
                           : Marshal.GetDelegateForFunctionPointer(symbol, t);
            }

            /// <summary>
            /// Runs uname -i, waits for it to exit and takes the first line of its output.
            /// </summary>
            private static string GetArchitecture()
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo("uname", "-i")
                                    {
                                        UseShellExecute = false,
                                        RedirectStandardInput = true,
                                        RedirectStandardOutput = true,
                                        RedirectStandardError = true,
                                        CreateNoWindow = true
                                    };
                using var process = System.Diagnostics.Process.Start(startInfo);
                process.WaitForExit();
                // No output gives an empty folder name, so the fallback path is the file name.
                return process.StandardOutput.ReadLine() ?? string.Empty;
            }

            /// <summary>
            /// Makes the same two attempts as the Windows LoadFile, using dlopen with lazy binding.
            /// </summary>
            private bool LoadFile(string fileName)
            {
                var h = dlopen(fileName, Rtld.Lazy);

                if (h == IntPtr.Zero)
                {
                    var p = Assembly.GetCallingAssembly().Location;
                    var path = Path.Combine(Path.GetDirectoryName(p), fileName);
                    h = dlopen(path, Rtld.Lazy);
                    if (h == IntPtr.Zero)
                    {
                        return false;
                    }
                }

                handle = h;

                return true;
            }
        }

        /// <summary>
        /// On a platform with no loader this returns without loading anything and leaves every
        /// field as it was.
        /// </summary>
        public static void Assign(Type t, string libName)
        {
            var loader = GetLoader();
            if (loader == null)
            {
                return;
            }
            AssignFromLibrary(t, libName, loader);
        }

        /// <summary>
        /// Loads libName or throws DllNotFoundException, then assigns every eligible static
        /// delegate field of t. On any exception, the fields this call set are reset to null and
        /// the library is freed before the exception is rethrown, so a call assigns either all its
        /// fields or none.
        /// </summary>
        private static void AssignFromLibrary(Type t, string libName, DynamicLibraryLoader dll)
        {
            var assignedFields = new List<FieldInfo>();

            if (!dll.Load(libName))
            {
                throw new DllNotFoundException();
            }

            try
            {
                // Type.GetFields() with no arguments returns only public fields, so non-public
                // delegate fields are never assigned.
                var fields = t.GetFields();
                foreach (var field in fields)
                {
                    // If the field is a static field of a delegatetype...
                    if (field.IsStatic && typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        // Get the UnmanagedDllAttribute...
                        var attrs = field.GetCustomAttributes(typeof(UnmanagedDllAttribute), true);

                        // Ignore field if there's no UnmanagedDllAttribute on this field...
                        if (attrs == null || attrs.Length != 1)
                        {
                            continue;
                        }
                        var unmanagedFn = (UnmanagedDllAttribute)attrs[0];

                        // Try the name of the UnmanagedDllAttribute first, otherwise try field name...
                        var name = unmanagedFn.EntryPoint;
                        if (string.IsNullOrEmpty(name))
                        {
                            name = field.Name;
                        }

                        // Try to get the UnmanagedFunctionPointerAttribute...
                        var funcattrs = field.FieldType.GetCustomAttributes(typeof(UnmanagedFunctionPointerAttribute), true);
                        // A delegate type that carries more than one
                        // UnmanagedFunctionPointerAttribute is skipped.
                        if (funcattrs != null && funcattrs.Length > 1)
                        {
                            continue;
                        }
                        var funcattr = funcattrs == null || funcattrs.Length == 0 ? null : (UnmanagedFunctionPointerAttribute)funcattrs[0];

                        // Don't continue if we've already loaded the address of the function for this field...
                        if (field.GetValue(null) != null)
                        {
                            continue;
                        }

                        // Load the function!
                        var symbol = dll.GetSymbol(name, field.FieldType);
                        if (symbol == null)
                        {
                            // If we didn't get the symbol, get the default character set of the current OS...
                            CharSet charset;
                            if (funcattr == null
                                || funcattr.CharSet == CharSet.Auto
                                || !System.Enum.IsDefined(typeof(CharSet), funcattr.CharSet))
                            {
                                // Example: with a default char size of 2, a field named Foo
                                // without a usable CharSet falls back to FooW, and with a size of
                                // 1 to FooA. Any other size tries no suffix and throws.
                                switch (Marshal.SystemDefaultCharSize)
                                {
                                    case 2:
                                        charset = CharSet.Unicode;
                                        break;
                                    case 1:
                                        charset = CharSet.Ansi;
                                        break;
                                    default:
                                        charset = CharSet.Auto;
                                        break;
                                }
                            }
                            else
                            {
                                charset = funcattr.CharSet;
                            }

                            // Try to get the symbol based on what we know about the the OS...
                            switch (charset)
                            {
                                case CharSet.Ansi:
                                    symbol = dll.GetSymbol(string.Format("{0}A", name), field.FieldType);
                                    break;
                                case CharSet.Unicode:
                                    symbol = dll.GetSymbol(string.Format("{0}W", name), field.FieldType);
                                    break;
                                default:
                                    break;
                            }

                            // Couldn't find the unmanged function in the library we're given.
                            if (symbol == null)
                            {
                                throw new EntryPointNotFoundException();
                            }
                        }

                        // Update the field value...
                        field.SetValue(null, symbol);

                        // Keep track of what we've done so far for error handling and cleanup...
                        assignedFields.Add(field);
                    }
                }

                // Cleanup as required...
                if (assignedFields.Count == 0)
                {
                    // No field was set, so nothing can call into the library and its handle is
                    // released. A repeat Assign for the same type therefore frees the handle it
                    // just opened and keeps the first call's delegates. When fields were set, the
                    // loader is dropped with its handle open, which keeps the library loaded for
                    // those delegates.
                    dll.Free();
                }
            }
            catch
            {
                // Undoes only this call's assignments; fields that were already non-null were
                // never touched.
                foreach (var field in assignedFields)
                {
                    field.SetValue(null, null);
                }

                dll.Free();
                throw;
            }
        }

        /// <summary>
        /// Only the Win32NT and Unix platform ids get a loader; every other id gets null.
        /// </summary>
        private static DynamicLibraryLoader GetLoader()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    return new WindowsDllLoader();
                case PlatformID.Unix:
                    return new UnixSharedLibraryLoader();
                default:
                    return null;
            }
        }
    }
}
