/*
 * Declares the native ServiceFeature interface: packed structs, unit codes, delegate signatures,
 * and static delegate fields that the static constructor fills through NativeLibraryLoader from
 * ServiceFeature.dll on Windows or libServiceFeature.so on Unix. The first use of any member runs
 * that binding, and if the library or an export is missing the exception leaves the static
 * constructor, so the runtime reports it wrapped in a TypeInitializationException. Each bound
 * function that creates, deletes, dumps or sets returns a byte status that callers pass to Check.
 */
using Galdetix.Helpers;
using System;
using System.Runtime.InteropServices;

namespace Ot2020.ServiceFeature.Net
{
    internal class NativeInvoker
    {
        static NativeInvoker()
        {
            // Binds every field below by its EntryPoint name; on a platform with no loader the
            // fields stay null.
            NativeLibraryLoader.Assign(typeof(NativeInvoker), "ServiceFeature");
        }

        /// <summary>
        /// Zero means success; any other status becomes an ArgumentOutOfRangeException naming
        /// result, without the status value itself.
        /// </summary>
        public static void Check(byte result)
        {
            if (result != 0)
            {
                throw new ArgumentOutOfRangeException("result");
            }
        }

        /// <summary>
        /// Pack = 1 with sequential layout gives three back-to-back floats, 12 bytes per element,
        /// in field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CalibratingSource
        {
            public float pos;
            public float xTan;
            public float yTan;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CameraAttitude
        {
            public float x;
            public float y;
            public float rotateByRound;
        }

        /// <summary>
        /// Byte codes for the unit argument of the native layout function; ServiceFeature maps the
        /// public LengthUnit enum onto them.
        /// </summary>
        internal static class LengthUnit
        {
            public const byte LengthUnit_mm = 1;
            public const byte LengthUnit_cm = 2;
            public const byte LengthUnit_dm = 3;
            public const byte LengthUnit_m = 4;
            public const byte LengthUnit_in = 5;
            public const byte LengthUnit_ft = 6;
        }

        /// <summary>
        /// Four packed floats, 16 bytes, in the order top, bottom, left, right, passed by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Rectangle
        {
            public float top;
            public float bottom;
            public float left;
            public float right;
        }

        /// <summary>
        /// No CharSet is set on these attributes, so if an export were missing the loader would
        /// retry with the suffix chosen from the platform's default character size.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageCalibratingCreateInvoker(IntPtr pOutput, byte numSource, [MarshalAs(UnmanagedType.LPArray)]CalibratingSource[]sources);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint ServiceFeatureImageCalibratingSizeInvoker();

        /// <summary>
        /// The native function writes the new handle through the out parameter; the other
        /// ImageProcessorParameter functions take that handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterCreateInvoker(out IntPtr handle, uint width, uint height);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterDeleteInvoker(IntPtr handle);

        /// <summary>
        /// capacity tells the native function how many bytes pValue can hold.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterDumpInvoker(IntPtr handle, IntPtr pValue, uint capacity);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterSetExposureInvoker(IntPtr handle, ushort value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterSetFocusInvoker(IntPtr handle, ushort x, byte focusTop, byte focusHeight);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureImageProcessorParameterSetVerticalOffsetInvoker(IntPtr handle, sbyte value);

        /// <summary>
        /// Size needed for a Dump of the given handle, unlike the layout and calibrating Size
        /// functions, which take no argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint ServiceFeatureImageProcessorParameterSizeInvoker(IntPtr handle);

        /// <summary>
        /// cameraCount travels separately from the array, which marshals as a pointer to its first
        /// element.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte ServiceFeatureTouchScreenLayoutCreateInvoker(IntPtr pOutput, Rectangle openArea, Rectangle displayArea, byte cameraCount, [MarshalAs(UnmanagedType.LPArray)]CameraAttitude[] cameraAttitudes, byte lengthUnit);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint ServiceFeatureTouchScreenLayoutSizeInvoker();

        /// <summary>
        /// Each field is static readonly and gets its delegate only through reflection in the
        /// static constructor; EntryPoint repeats the field name, so the loader would find the same
        /// export without it.
        /// </summary>
        [UnmanagedDll(EntryPoint = "ServiceFeatureImageCalibratingSize")]
        public static readonly ServiceFeatureImageCalibratingSizeInvoker ServiceFeatureImageCalibratingSize;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageCalibratingCreate")]
        public static readonly ServiceFeatureImageCalibratingCreateInvoker ServiceFeatureImageCalibratingCreate;

        [UnmanagedDll(EntryPoint = "ServiceFeatureTouchScreenLayoutSize")]
        public static readonly ServiceFeatureTouchScreenLayoutSizeInvoker ServiceFeatureTouchScreenLayoutSize;

        [UnmanagedDll(EntryPoint = "ServiceFeatureTouchScreenLayoutCreate")]
        public static readonly ServiceFeatureTouchScreenLayoutCreateInvoker ServiceFeatureTouchScreenLayoutCreate;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterCreate")]
        public static readonly ServiceFeatureImageProcessorParameterCreateInvoker ServiceFeatureImageProcessorParameterCreate;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterDelete")]
        public static readonly ServiceFeatureImageProcessorParameterDeleteInvoker ServiceFeatureImageProcessorParameterDelete;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterSize")]
        public static readonly ServiceFeatureImageProcessorParameterSizeInvoker ServiceFeatureImageProcessorParameterSize;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterDump")]
        public static readonly ServiceFeatureImageProcessorParameterDumpInvoker ServiceFeatureImageProcessorParameterDump;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterSetFocus")]
        public static readonly ServiceFeatureImageProcessorParameterSetFocusInvoker ServiceFeatureImageProcessorParameterSetFocus;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterSetExposure")]
        public static readonly ServiceFeatureImageProcessorParameterSetExposureInvoker ServiceFeatureImageProcessorParameterSetExposure;

        [UnmanagedDll(EntryPoint = "ServiceFeatureImageProcessorParameterSetVerticalOffset")]
        public static readonly ServiceFeatureImageProcessorParameterSetVerticalOffsetInvoker ServiceFeatureImageProcessorParameterSetVerticalOffset;
    }
}
