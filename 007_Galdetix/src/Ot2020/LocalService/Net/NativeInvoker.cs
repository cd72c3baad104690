/*
 * Declares the native functions used by ImageProcessor, SourceCollection and CameraFitter as
 * static delegate fields, along with the packed structs and callback types they exchange. The
 * static constructor runs NativeLibraryLoader.Assign on LocalFeature before any field is first
 * read, filling each field from the export named in its attribute. If the library or an export is
 * missing, the static constructor throws and the type becomes unusable. On an unsupported platform
 * the fields stay null. Every entry point and callback is declared stdcall.
 */
namespace Ot2020.LocalService.Net
{
    using Galdetix.Helpers;

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal static class NativeInvoker
    {
        /// <summary>
        /// Pack = 1 places x directly after the one-byte flag, so the struct is 5 bytes with no
        /// padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PrecalculatedPoint
        {
            public byte isExist;
            public UInt16 x;
            public UInt16 y;
        }

        /// <summary>
        /// An input buffer is described as a pointer plus a byte count; with Pack = 1 this takes 12
        /// bytes in a 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TypelessArrayInput
        {
            public IntPtr ptr;
            public UInt32 length;
        }

        /// <summary>
        /// As CameraFitter.Fit uses it, the native side may write up to capacity bytes at ptr and
        /// stores the count it wrote as a UInt32 at pLength.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TypelessArrayOutput
        {
            public IntPtr ptr;
            public UInt32 capacity;
            public IntPtr pLength; // <UInt32>
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint ImageProcessorResultSizeInvoker();

        /// <summary>
        /// Although these fields are readonly, the loader sets them by reflection while the static
        /// constructor runs.
        /// </summary>
        [UnmanagedDll(EntryPoint = "LocalFeatureImageProcessorResultSize")]
        public static readonly ImageProcessorResultSizeInvoker ImageProcessorResultSize;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr ImageProcessorCreateInvoker(UInt16 width, UInt16 height, TypelessArrayInput parameters);

        [UnmanagedDll(EntryPoint = "LocalFeatureImageProcessorCreate")]
        public static readonly ImageProcessorCreateInvoker ImageProcessorCreate;


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ImageProcessorDeleteInvoker(IntPtr pContext);

        [UnmanagedDll(EntryPoint = "LocalFeatureImageProcessorDelete")]
        public static readonly ImageProcessorDeleteInvoker ImageProcessorDelete;


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ImageProcessorProcessInvoker(IntPtr pContext, TypelessArrayInput image, IntPtr pImageProcessorResult);

        [UnmanagedDll(EntryPoint = "LocalFeatureImageProcessorProcess")]
        public static readonly ImageProcessorProcessInvoker ImageProcessorProcess;


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr CameraFitterSourceCollectionCreateInvoker(byte type, byte cameraCount);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterSourceCollectionCreate")]
        public static readonly CameraFitterSourceCollectionCreateInvoker CameraFitterSourceCollectionCreate;



        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CameraFitterSourceCollectionDeleteInvoker(IntPtr pContext);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterSourceCollectionDelete")]
        public static readonly CameraFitterSourceCollectionDeleteInvoker CameraFitterSourceCollectionDelete;



        /// <summary>
        /// The pointer array carries no length of its own.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CameraFitterSourceCollectionAddItemInvoker(IntPtr pContext, IntPtr[] pImageProcessorResult);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterSourceCollectionAddItem")]
        public static readonly CameraFitterSourceCollectionAddItemInvoker CameraFitterSourceCollectionAddItem;



        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr CameraFitterCreateInvoker(TypelessArrayInput touchScreenLayout, byte cameraCount, TypelessArrayInput[] cameraCalibrating);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterCreate")]
        public static readonly CameraFitterCreateInvoker CameraFitterCreate;



        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CameraFitterDeleteInvoker(IntPtr pContext);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterDelete")]
        public static readonly CameraFitterDeleteInvoker CameraFitterDelete;



        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CameraFitterPrecalculateInvoker(IntPtr pContext, IntPtr[] pImageProcessorResult, out PrecalculatedPoint output);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterPrecalculate")]
        public static readonly CameraFitterPrecalculateInvoker CameraFitterPrecalculate;



        /// <summary>
        /// CameraFitter.Fit treats any nonzero result as failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte CameraFitterFitInvoker(IntPtr pContext, UInt16 sourceCollectionCount, IntPtr[] pSourceCollections, TypelessArrayOutput touchScreenLayout, IntPtr progressDestination, OnProgressHandler onProgress, IntPtr previewDestination, OnPreviewHandler onPreview);

        [UnmanagedDll(EntryPoint = "LocalFeatureCameraFitterFit")]
        public static readonly CameraFitterFitInvoker CameraFitterFit;



        /// <summary>
        /// These callbacks are marshaled as function pointers, so the managed delegate must stay
        /// reachable while native code can call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnProgressHandler(IntPtr destination, byte percentage);



        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnPreviewHandler(IntPtr destination, UInt16 groupIndex, UInt16 x, UInt16 y);


        /// <summary>
        /// SourceCollection maps its FitType values onto these byte codes.
        /// </summary>
        public static class CameraFitterSourceCollectionType
        {
            public static byte Unknown = 0;
            public static byte Straight = 1;
            public static byte Vertical = 2;
            public static byte Horizontal = 3;
        }

        static NativeInvoker()
        {
            // The name has no extension, so the loader tries LocalFeature.dll on Windows and
            // libLocalFeature.so on Unix, each also under an architecture subfolder.
            NativeLibraryLoader.Assign(typeof(NativeInvoker), @"LocalFeature");
        }
    }
}
