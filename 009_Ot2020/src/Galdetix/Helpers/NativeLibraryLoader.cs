/*
 * Binds public static delegate fields of a type to functions exported by a native library at run
 * time, choosing a Windows or Unix loader from the running platform. Assign picks the loader, and
 * AssignFromLibrary loads the library, walks the type's fields and resolves each marked field's
 * export by name, with an A or W suffix as a fallback. Each loader holds one library handle: Load
 * sets it, GetSymbol reads it and Free releases it, so symbols resolve only after a successful
 * Load. On any failure the fields set so far go back to null and the library is freed before the
 * exception moves on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Galdetix.Helpers
{
    public static class NativeLibraryLoader
    {
        /// <summary>
        /// On any platform other than Win32NT or Unix this returns without binding anything, so the
        /// delegate fields stay null and calling them fails later rather than here.
        /// </summary>
        public static void Assign(Type t, string libName)
        {
            DynamicLibraryLoader loader = GetLoader();
            if (loader == null)
            {
                return;
            }
            AssignFromLibrary(t, libName, loader);
        }

        private static void AssignFromLibrary(Type t, string libName, DynamicLibraryLoader dll)
        {
            // λ¡¥Ýô´ööçé?field¬Ê
            List<FieldInfo> assignedFields = new List<FieldInfo>();
            // A library that cannot be opened under any candidate path fails the whole binding
            // before any field is touched, so there is nothing to roll back yet.
            if (!dll.Load(libName))
            {
                throw new DllNotFoundException();
            }
            try
            {
                // GetFields with no arguments returns only public fields, so private or internal
                // delegate fields are never bound.
                foreach (FieldInfo field in t.GetFields())
                {
                    // static field∪¤─¿
                    if (!field.IsStatic || !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }

                    // UnmanagedDllAttribute¬Ê
                    object[] unmanagedAttributes = field.GetCustomAttributes(typeof(UnmanagedDllAttribute), true);
                    // A field needs exactly one UnmanagedDll attribute to be bound; fields without
                    // one are skipped silently.
                    if (unmanagedAttributes == null || unmanagedAttributes.Length != 1)
                    {
                        continue;
                    }
                    string entryPoint = ((UnmanagedDllAttribute)unmanagedAttributes[0]).EntryPoint;
                    // An empty or null EntryPoint falls back to the field's own name, so a field
                    // named Foo binds the export Foo.
                    if (string.IsNullOrEmpty(entryPoint))
                    {
                        entryPoint = field.Name;
                    }
                    // Unmanaged Functiton Pointer Attribute¬Ê
                    object[] attributes = field.FieldType.GetCustomAttributes(typeof(UnmanagedFunctionPointerAttribute), true);
                    if (attributes != null && attributes.Length > 1)
                    {
                        continue;
                    }
                    // The delegate type's UnmanagedFunctionPointer attribute is optional, and its
                    // CharSet only matters when the plain export name is missing.
                    UnmanagedFunctionPointerAttribute functionPointer = attributes != null && attributes.Length > 0 ? (UnmanagedFunctionPointerAttribute)attributes[0] : null;
                    // A field that already holds a delegate keeps it and is not recorded, so a
                    // rollback never clears it.
                    if (field.GetValue(null) != null)
                    {
                        // λòÒ∫¿¬Ê
                        continue;
                    }

                    // The exact export name is always tried first; the suffixed names below are
                    // only a fallback.
                    Delegate function = dll.GetSymbol(entryPoint, field.FieldType);
                    if (function == null)
                    {
                        CharSet charSet;
                        // With no attribute, CharSet.Auto, or a value the CharSet enum does not
                        // define, the suffix follows the platform's default character size: 1 byte
                        // picks Ansi, 2 bytes picks Unicode, and any other size leaves Auto.
                        if (functionPointer == null || functionPointer.CharSet == CharSet.Auto || !Enum.IsDefined(typeof(CharSet), functionPointer.CharSet))
                        {
                            switch (Marshal.SystemDefaultCharSize)
                            {
                                case 1:
                                    charSet = CharSet.Ansi;
                                    break;
                                case 2:
                                    charSet = CharSet.Unicode;
                                    break;
                                default:
                                    charSet = CharSet.Auto;
                                    break;
                            }
                        }
                        else
                        {
                            charSet = functionPointer.CharSet;
                        }

                        // Ansi retries with an A suffix and Unicode with W, so entry point Foo
                        // under Unicode looks up FooW; Auto, or a CharSet such as None that has no
                        // case here, leaves the function null.
                        switch (charSet)
                        {
                            case CharSet.Auto:
                                break;
                            case CharSet.Ansi:
                                function = dll.GetSymbol(string.Format("{0}A", entryPoint), field.FieldType);
                                break;
                            case CharSet.Unicode:
                                function = dll.GetSymbol(string.Format("{0}W", entryPoint), field.FieldType);
                                break;
                        }
                        // Any field still without a function aborts the whole binding through the
                        // catch below.
                        if (function == null)
                        {
                            throw new EntryPointNotFoundException();
                        }
                    }
                    // SetValue with a null target writes the static field, and the field is
                    // recorded so a later failure can undo it.
                    field.SetValue(null, function);
                    assignedFields.Add(field);
                }

                // When nothing was bound the library is released; otherwise the handle stays open
                // because the stored delegates point into it.
                if (assignedFields.Count == 0)
                {
                    dll.Free();
                    return;
                }
            }
            catch
            {
                // Rollback: every field this call set goes back to null and the library is freed,
                // so a failed binding leaves no half-bound type before the exception is rethrown.
                foreach (FieldInfo field in assignedFields)
                {
                    field.SetValue(null, null);
                }
                dll.Free();
                throw;
            }
        }

        private static DynamicLibraryLoader GetLoader()
        {
            // Only Win32NT and Unix map to a loader; every other platform value yields null.
            PlatformID platform = Environment.OSVersion.Platform;
            switch (platform)
            {
                case PlatformID.Win32NT:
                    // WindowsªÒª¯┐¡?
                    return new WindowsDllLoader();
                case PlatformID.Unix:
                    // Linuxª«ª¯ª¤MacªÒª¯┐¡?
                    return new UnixSharedLibraryLoader();
                default:
                    // ∫£ª╬ªÒª¯┐¡?
                    return null;
            }
        }

        /// <summary>
        /// Contract shared by both loaders: Load opens one library and keeps its handle, GetSymbol
        /// turns an export into a delegate of the given type or returns null, and Free closes the
        /// handle.
        /// </summary>
        private interface DynamicLibraryLoader
        {
            bool Load(string libName);

            void Free();

            Delegate GetSymbol(string symbolName, Type t);
        }

        private class WindowsDllLoader : DynamicLibraryLoader
        {
            /// <summary>
            /// Read once from PROCESSOR_ARCHITECTURE and used as a subfolder name when the plain
            /// path fails to load.
            /// </summary>
            private static readonly string Architecture = GetArchitecture();
            /// <summary>
            /// Null until a LoadFile call succeeds and again after Free; GetSymbol returns null
            /// while it is null.
            /// </summary>
            private IntPtr? handle;

            /// <summary>
            /// Search order for ServiceFeature: ServiceFeature.dll through LoadLibrary's own
            /// search, then the same name in the calling assembly's folder, then the architecture
            /// subfolder path by both routes.
            /// </summary>
            public bool Load(string libName)
            {
                if (libName == null)
                {
                    return false;
                }

                string fileName;
                // The suffix check ignores case, so Foo.DLL is used as given while Foo becomes
                // Foo.dll.
                if (libName.ToLower().EndsWith(".dll"))
                {
                    fileName = libName;
                }
                else
                {
                    fileName = string.Format("{0}.dll", libName);
                }

                if (!LoadFile(fileName))
                {
                    // Only the file name is kept for the fallback, so any folder given in libName
                    // is dropped here.
                    string archFilePath = Path.Combine(Architecture, Path.GetFileName(fileName));
                    if (!LoadFile(archFilePath))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// A second call does nothing, because the handle is cleared after it is released.
            /// </summary>
            public void Free()
            {
                if (handle != null)
                {
                    FreeLibrary(handle.Value);
                    handle = null;
                }
            }

            public Delegate GetSymbol(string symbolName, Type t)
            {
                if (handle == null)
                {
                    return null;
                }
                // GetProcAddress returns zero for an unknown export; that becomes null so the
                // caller can try the suffixed name.
                IntPtr ptr = GetProcAddress(handle.Value, symbolName);
                if (ptr == IntPtr.Zero)
                {
                    return null;
                }
                // The pointer is wrapped as a delegate of type t, whose signature must match the
                // export.
                return Marshal.GetDelegateForFunctionPointer(ptr, t);
            }

            [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr LoadLibrary(string path);

            [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr FreeLibrary(IntPtr library);

            [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr GetProcAddress(IntPtr library, string funcName);

            private static string GetArchitecture()
            {
                return Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Process);
            }

            /// <summary>
            /// The name is tried first as given, then joined to the folder of the assembly reported
            /// by GetCallingAssembly; only a successful load replaces the stored handle.
            /// </summary>
            private bool LoadFile(string fileName)
            {
                IntPtr handle = LoadLibrary(fileName);
                if (handle == IntPtr.Zero)
                {
                    handle = LoadLibrary(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), fileName));
                    if (handle == IntPtr.Zero)
                    {
                        return false;
                    }
                }
                this.handle = handle;
                return true;
            }
        }

        private class UnixSharedLibraryLoader : DynamicLibraryLoader
        {
            /// <summary>
            /// Mode flags for dlopen; only Lazy is used, which defers resolving each function until
            /// it is first called.
            /// </summary>
            private class Rtld
            {
                public const int Lazy = 0x00001;
                public const int Now = 0x00002;
                public const int BindingMask = 0x3;
                public const int Noload = 0x00004;
                public const int Deepbind = 0x00008;
            }

            /// <summary>
            /// Taken from the first output line of uname -i and used as a subfolder name when the
            /// plain path fails to load.
            /// </summary>
            private static readonly string Architecture = GetArchitecture();
            private IntPtr? handle;

            public bool Load(string libName)
            {
                if (libName == null)
                {
                    return false;
                }

                // A name not ending in .so becomes lib<name>.so, so ServiceFeature loads
                // libServiceFeature.so; a folder in the name is kept.
                string fileName = libName;
                if (!libName.EndsWith(".so"))
                {
                    fileName = Path.Combine(Path.GetDirectoryName(libName), string.Format("lib{0}.so", Path.GetFileName(libName)));
                }

                if (!LoadFile(fileName))
                {
                    // As on Windows, the fallback keeps only the file name, so ServiceFeature
                    // becomes libServiceFeature.so inside the architecture folder.
                    string archFilePath = Path.Combine(Architecture, Path.GetFileName(fileName));
                    if (!LoadFile(archFilePath))
                    {
                        return false;
                    }
                }
                return true;
            }

            public void Free()
            {
                if (handle != null)
                {
                    dlclose(handle.Value);
                    handle = null;
                }
            }

            /// <summary>
            /// Same rules as the Windows loader: null without a handle or when dlsym finds no such
            /// symbol.
            /// </summary>
            public Delegate GetSymbol(string symbolName, Type t)
            {
                if (handle == null)
                {
                    return null;
                }

                IntPtr ptr = dlsym(handle.Value, symbolName);
                if (ptr == IntPtr.Zero)
                {
                    return null;
                }
                return Marshal.GetDelegateForFunctionPointer(ptr, t);
            }

            /// <summary>
            /// These imports are resolved from the library named dl, which provides dlopen, dlsym
            /// and dlclose.
            /// </summary>
            [DllImport("dl", EntryPoint = "dlopen")]
            private static extern IntPtr dlopen([MarshalAs(UnmanagedType.LPStr)] string fileName, int mode);

            [DllImport("dl", EntryPoint = "dlsym")]
            private static extern IntPtr dlsym(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string name);

            [DllImport("dl", EntryPoint = "dlclose")]
            private static extern void dlclose(IntPtr handle);

            /// <summary>
            /// Runs uname -i once, waits for it to exit, then takes only the first line of its
            /// output.
            /// </summary>
            private static string GetArchitecture()
            {
                using Process cmd = Process.Start(new ProcessStartInfo("uname", "-i")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                });
                cmd.WaitForExit();
                // No output gives an empty folder name, so the fallback path is the file name.
                return cmd.StandardOutput.ReadLine() ?? string.Empty;
            }

            private bool LoadFile(string fileName)
            {
                // The same two-step search as on Windows, opening with Rtld.Lazy each time.
                IntPtr handle = dlopen(fileName, Rtld.Lazy);
                if (handle == IntPtr.Zero)
                {
                    handle = dlopen(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), fileName), Rtld.Lazy);
                    if (handle == IntPtr.Zero)
                    {
                        return false;
                    }
                }
                this.handle = handle;
                return true;
            }
        }
    }

    /// <summary>
    /// Marks a static delegate field for binding by NativeLibraryLoader; the loader skips any field
    /// that lacks exactly one of these.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class UnmanagedDllAttribute : Attribute
    {
        /// <summary>
        /// Export name to bind; when left empty, the loader uses the field name.
        /// </summary>
        public string EntryPoint;

        public UnmanagedDllAttribute()
        {
            EntryPoint = string.Empty;
        }
    }
}
