/*
 * Binds a type's static delegate fields to functions exported by a native library at runtime.
 * Assign picks a loader by OS platform (Win32NT or Unix; on any other platform nothing is bound).
 * AssignFromLibrary then loads the library by name and walks the type's public fields. For each
 * static delegate field marked with UnmanagedDllAttribute, it resolves the export and stores the
 * delegate. A loader keeps the handle from its last successful load. That handle is freed when no
 * field was bound, or when binding fails; on failure, the fields already set are reset to null
 * before the exception is rethrown.
 */
namespace Galdetix.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;

	public static class NativeLibraryLoader
	{
		/// <summary>
		/// These are dlopen mode flags; of them, LoadFile passes only Lazy.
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
		/// 使用指定的函式庫名稱搜尋此特性所標註的元件，並宣告之。
		/// </summary>
		/// <param name="t">要搜尋的類別或結構。</param>
		/// <param name="libName">函式庫名稱。</param>
		public static void Assign(Type t, String libName) {
			// With no loader for this platform, the method returns and every field stays null.
			DynamicLibraryLoader dll = GetLoader();
			if (dll == null)
				return;
			AssignFromLibrary(t, libName, dll);
		}

		/// <summary>
		/// 使用指定的函式庫搜尋此特性所標註的元件，並宣告之。
		/// </summary>
		/// <param name="t">要搜尋的類別或結構。</param>
		/// <param name="libName">函式庫名稱。</param>
		/// <param name="dll">要使用的函數庫。</param>
		private static void AssignFromLibrary(Type t, String libName, DynamicLibraryLoader dll) {
			List<FieldInfo> loadedField = new List<FieldInfo>();
			// A failed load throws before any field is touched, so there is nothing to roll back.
			if (!dll.Load(libName))
				throw new DllNotFoundException();

			try {
				foreach (FieldInfo field in t.GetFields())
					if (field.IsStatic && typeof(Delegate).IsAssignableFrom(field.FieldType)) {
						Attribute[] attribs = (Attribute[])field.GetCustomAttributes(typeof(UnmanagedDllAttribute), true);

						if (attribs != null && attribs.Length == 1) {
							String procName = ((UnmanagedDllAttribute)attribs[0]).EntryPoint;
							// An empty EntryPoint, which is the attribute's default, falls back to
							// the field name.
							if (String.IsNullOrEmpty(procName))
								procName = field.Name;

							Attribute[] customAttribs = (Attribute[])field.FieldType.GetCustomAttributes(typeof(UnmanagedFunctionPointerAttribute), true);
							// The delegate type may carry at most one
							// UnmanagedFunctionPointerAttribute; its CharSet decides which
							// suffixed name is tried if the plain name is missing.
							if (customAttribs == null || customAttribs.Length <= 1) {
								UnmanagedFunctionPointerAttribute ufpAttr = customAttribs == null || customAttribs.Length == 0 ? null : (UnmanagedFunctionPointerAttribute)customAttribs[0];
								// Fields that already hold a delegate are left alone and not
								// recorded as loaded, so a rollback never clears them.
								if (field.GetValue(null) == null) {
									Delegate symbol = dll.GetSymbol(procName, field.FieldType);
									// When the plain name is not exported, an A or W suffix is
									// tried. With no attribute, an Auto charset or an undefined
									// value, SystemDefaultCharSize picks Ansi for 1 and Unicode
									// for 2; for example, a size of 2 turns Foo into FooW.
									if (symbol == null) {
										CharSet charset = CharSet.Auto;
										if (ufpAttr == null || ufpAttr.CharSet == CharSet.Auto || !Enum.IsDefined(typeof(CharSet), ufpAttr.CharSet))
											switch (Marshal.SystemDefaultCharSize) {
												case 1:
													charset = CharSet.Ansi;
													break;
												case 2:
													charset = CharSet.Unicode;
													break;
											}
										else
											charset = ufpAttr.CharSet;

										// Any other charset, such as None or an Auto left over
										// from an unexpected char size, leaves symbol null and
										// ends in EntryPointNotFoundException.
										switch (charset) {
											case CharSet.Ansi:
												symbol = dll.GetSymbol($"{procName}A", field.FieldType);
												break;
											case CharSet.Unicode:
												symbol = dll.GetSymbol($"{procName}W", field.FieldType);
												break;
										}
										if (symbol == null)
											throw new EntryPointNotFoundException();
									}

									field.SetValue(null, symbol);
									loadedField.Add(field);
								}
							}
						}
					}
				// If nothing was bound, the handle is released; otherwise the library stays
				// loaded, which the stored delegates need.
				if (loadedField.Count == 0)
					dll.Free();
			}
			catch {
				// Any exception nulls the fields bound so far and frees the library before
				// rethrowing, so no field keeps a delegate into an unloaded library.
				foreach (var field in loadedField)
					field.SetValue(null, null);
				dll.Free();
				throw;
			}
		}


		/// <summary>
		/// A new loader is created on each call, so each Assign works with its own handle.
		/// </summary>
		private static DynamicLibraryLoader GetLoader() {
			switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
					return new WindowsDllLoader();
				case PlatformID.Unix:
					return new UnixSharedLibraryLoader();
			}
			return null;
		}

		/// <summary>
		/// 一個動態函式庫載入器。
		/// </summary>
		private interface DynamicLibraryLoader {
			bool Load(String libName);

			void Free();

			Delegate GetSymbol(String symbolName, Type t);
		}

		#region AbsDllLoaderImpletation

		/// <summary>
		/// 微軟Windows系統下的動態函式庫載入器
		/// </summary>
		private class WindowsDllLoader : DynamicLibraryLoader {
			/// <summary>
			/// The process's PROCESSOR_ARCHITECTURE value is read once per process and used as the
			/// subfolder in the fallback load path.
			/// </summary>
			private static readonly String Architecture = GetArchitecture();

			/// <summary>
			/// This is null until a load succeeds, and reset to null by Free.
			/// </summary>
			private IntPtr? handle;

			[DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CallingConvention = CallingConvention.StdCall)]
			private static extern IntPtr LoadLibrary(String path);

			[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CallingConvention = CallingConvention.StdCall)]
			private static extern IntPtr FreeLibrary(IntPtr library);

			[DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CallingConvention = CallingConvention.StdCall)]
			private static extern IntPtr GetProcAddress(IntPtr library, String funcName);

			public Boolean Load(String libName) {
				if (libName == null)
					return false;
				String realLibName;
				// A name without a case-insensitive .dll suffix gets one, so LocalFeature becomes
				// LocalFeature.dll.
				if (libName.ToLower().EndsWith(".dll"))
					realLibName = libName;
				else
					realLibName = $"{libName}.dll";

				// The fallback keeps only the file name under the architecture folder; for
				// example, AMD64 gives AMD64\LocalFeature.dll.
				if (!LoadFile(realLibName)) {
					String path = Path.Combine(Architecture, Path.GetFileName(realLibName));
					if (!LoadFile(path))
						return false;
				}
				return true;
			}

			public void Free() {
				if (handle != null) {
					FreeLibrary(handle.Value);
					handle = null;
				}
			}

			public Delegate GetSymbol(String symbolName, Type t) {
				if (handle == null)
					return null;

				// A missing export gives null, which the caller answers by trying a suffixed name.
				IntPtr symbol = GetProcAddress(handle.Value, symbolName);
				if (symbol == IntPtr.Zero)
					return null;

				return Marshal.GetDelegateForFunctionPointer(symbol, t);
			}

			private static String GetArchitecture() {
				return Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Process);
			}

			private Boolean LoadFile(String fileName) {
				IntPtr libptr = LoadLibrary(fileName);
				if (libptr == IntPtr.Zero) {
					// Each name is tried first as given, leaving the search to LoadLibrary, and
					// then relative to the directory of the calling assembly's location.
					libptr = LoadLibrary(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), fileName));
					if (libptr == IntPtr.Zero)
						return false;
				}
				handle = libptr;
				return true;
			}
		}


		/// <summary>
		/// Unix 相似系創當下的動態函式庫載入器
		/// </summary>
		private class UnixSharedLibraryLoader : DynamicLibraryLoader {
			/// <summary>
			/// The first line printed by uname -i is read once per process and used as the
			/// subfolder in the fallback load path.
			/// </summary>
			private static readonly String Architecture = GetArchitecture();

			private IntPtr? handle;

			[DllImport("dl", EntryPoint = "dlopen")]
			private static extern IntPtr dlopen(String fileName, Int32 mode);

			[DllImport("dl", EntryPoint = "dlsym")]
			private static extern IntPtr dlsym(IntPtr handle, String name);

			[DllImport("dl", EntryPoint = "dlclose")]
			private static extern void dlclose(IntPtr handle);

			public Boolean Load(String libName) {
				if (libName == null)
					return false;
				// A name without .so becomes lib<name>.so, so LocalFeature becomes
				// libLocalFeature.so; a folder in the name is kept.
				String realLibName = libName;
				if(!libName.EndsWith(".so")) {
					realLibName = Path.Combine(Path.GetDirectoryName(libName), $"lib{Path.GetFileName(libName)}.so");
				}

				if (!LoadFile(realLibName)) {
					String path = Path.Combine(Architecture, Path.GetFileName(realLibName));
					if (!LoadFile(path))
						return false;
				}
				return true;
			}

			public void Free() {
				if (handle != null) {
					dlclose(handle.Value);
					handle = null;
				}
			}

			public Delegate GetSymbol(String symbolName, Type t) {
				if (handle == null)
					return null;

				IntPtr symbol = dlsym(handle.Value, symbolName);
				if (symbol == IntPtr.Zero)
					return null;

				return Marshal.GetDelegateForFunctionPointer(symbol, t);
			}

			/// <summary>
			/// This blocks until uname exits, then reads only its first line of output.
			/// </summary>
			private static String GetArchitecture() {
				using Process proc = Process.Start(new ProcessStartInfo("uname", "-i") {
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					CreateNoWindow = true
				});
				proc.WaitForExit();
				// No output gives an empty folder name, so the fallback path is the file name.
				return proc.StandardOutput.ReadLine() ?? String.Empty;
			}

			private Boolean LoadFile(String fileName) {
				// Lazy binding defers resolving functions until their first call; the same
				// two-step search as on Windows follows.
				IntPtr libptr = dlopen(fileName, Rtld.Lazy);
				if (libptr == IntPtr.Zero) {
					libptr = dlopen(Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), fileName), Rtld.Lazy);
					if (libptr == IntPtr.Zero)
						return false;
				}
				handle = libptr;
				return true;
			}
		}
		#endregion
	}
}
