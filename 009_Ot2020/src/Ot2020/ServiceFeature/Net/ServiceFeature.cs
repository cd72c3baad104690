/*
 * Wraps the native ServiceFeature functions behind managed types. Each create call follows the
 * same path: ask the native side how many bytes its output needs, allocate that many in a
 * SmartPtr, convert the public classes into packed native structs, let the native function fill
 * the buffer, check the status, and copy the buffer out as a byte array before the using block
 * frees it. ImageProcessorParameter instead holds a native handle from creation until Dispose or
 * finalization, and its setters and Dump work on that handle.
 */
using Galdetix.Helpers;
using Ot2020.ServiceFeature.Net.Types;
using System;
using System.Collections.Generic;
using Types = Ot2020.ServiceFeature.Net.Types;

namespace Ot2020.ServiceFeature.Net
{
    public static class ServiceFeature
    {
        /// <summary>
        /// Translates the public enum into native byte codes; an enum value missing here makes
        /// TouchScreenLayoutCreate return null.
        /// </summary>
        private static readonly Dictionary<LengthUnit, byte> LengthUnitMap = createLengthUnitMap();

        private static Dictionary<LengthUnit, byte> createLengthUnitMap()
        {
            return new Dictionary<LengthUnit, byte>{
                    {LengthUnit.Millimeter, NativeInvoker.LengthUnit.LengthUnit_mm},
                    {LengthUnit.Centimeter, NativeInvoker.LengthUnit.LengthUnit_cm},
                    {LengthUnit.Decimeter, NativeInvoker.LengthUnit.LengthUnit_dm},
                    {LengthUnit.Meter, NativeInvoker.LengthUnit.LengthUnit_m},
                    {LengthUnit.Inch, NativeInvoker.LengthUnit.LengthUnit_in},
                    {LengthUnit.Feet, NativeInvoker.LengthUnit.LengthUnit_ft},
                };
        }

        public static byte[] TouchScreenLayoutCreate(Types.Rectangle openArea, Types.Rectangle displayArea, Types.CameraAttitude[] cameraAttitudes, Types.LengthUnit lengthUnit)
        {
            // The buffer is allocated before the unit is validated, so it exists even on the early
            // null return; using frees it on every path.
            using (SmartPtr pOutput = new SmartPtr((int)NativeInvoker.ServiceFeatureTouchScreenLayoutSize.Invoke()))
            {
                NativeInvoker.Rectangle nativeOpenArea = new NativeInvoker.Rectangle { top = openArea.Top, bottom = openArea.Bottom, left = openArea.Left, right = openArea.Right };
                NativeInvoker.Rectangle nativeDisplayArea = new NativeInvoker.Rectangle { top = displayArea.Top, bottom = displayArea.Bottom, left = displayArea.Left, right = displayArea.Right };
                NativeInvoker.CameraAttitude[] nativeCameraAttitudes;
                // A null array sends a count of 0 and a null pointer.
                if (cameraAttitudes != null)
                {
                    nativeCameraAttitudes = new NativeInvoker.CameraAttitude[cameraAttitudes.Length];
                    for (int i = 0; i < cameraAttitudes.Length; ++i)
                    {
                        nativeCameraAttitudes[i] = new NativeInvoker.CameraAttitude { x = cameraAttitudes[i].X, y = cameraAttitudes[i].Y, rotateByRound = cameraAttitudes[i].RotateByRound };
                    }
                }
                else
                {
                    nativeCameraAttitudes = null;
                }
                byte nativeLengthUnit;
                // Values outside the map, such as an integer cast to LengthUnit, return null
                // without calling the native function.
                if (!LengthUnitMap.TryGetValue(lengthUnit, out nativeLengthUnit))
                {
                    return null;
                }
                // The (byte) cast keeps the low 8 bits of the count, so 256 attitudes would pass 0
                // and 300 would pass 44; a nonzero status throws from Check and using still frees
                // the buffer.
                NativeInvoker.Check(
                    NativeInvoker.ServiceFeatureTouchScreenLayoutCreate.Invoke(
                        pOutput.Ptr,
                        nativeOpenArea,
                        nativeDisplayArea,
                        nativeCameraAttitudes == null ? (byte)0 : (byte)nativeCameraAttitudes.Length,
                        nativeCameraAttitudes,
                        nativeLengthUnit));
                // The result is a managed copy of the whole buffer, Size bytes long, so it
                // outlives the freed memory.
                return pOutput.Dump();
            }
        }

        /// <summary>
        /// Same path as TouchScreenLayoutCreate with no unit to map; a null source passes a count
        /// of 0, and the count is cast to byte the same way.
        /// </summary>
        public static byte[] ImageCalibratingCreate(Types.CalibratingSource[] source)
        {
            using (SmartPtr pOutput = new SmartPtr((int)NativeInvoker.ServiceFeatureImageCalibratingSize.Invoke()))
            {
                NativeInvoker.CalibratingSource[] nativeSource;
                if(source != null)
                {
                    nativeSource = new NativeInvoker.CalibratingSource[source.Length];
                    for(int index = 0; index < source.Length; index++)
                    {
                        nativeSource[index] = new NativeInvoker.CalibratingSource
                        {
                            pos = source[index].pos,
                            xTan = source[index].xTan,
                            yTan = source[index].yTan
                        };
                    }
                }
                else
                {
                    nativeSource = null;
                }
                NativeInvoker.Check(NativeInvoker.ServiceFeatureImageCalibratingCreate.Invoke(
                    pOutput.Ptr,
                    nativeSource == null ? (byte)0 : (byte)nativeSource.Length,
                    nativeSource));
                return pOutput.Dump();
            }
        }

        /// <summary>
        /// Owns one native parameter handle: create it with a size, adjust it with the setters,
        /// read its bytes with Dump, then Dispose to delete the handle.
        /// </summary>
        public class ImageProcessorParameter : IDisposable
        {
            private readonly IntPtr instance;

            /// <summary>
            /// Width and height are cast to uint, so a negative value wraps, for example -1 becomes
            /// 4294967295; a nonzero status throws from the constructor.
            /// </summary>
            public ImageProcessorParameter(int width, int height)
            {
                NativeInvoker.Check(
                    NativeInvoker.ServiceFeatureImageProcessorParameterCreate.Invoke(
                        out instance,
                        (uint)width,
                        (uint)height));
            }

            /// <summary>
            /// x is cast to ushort and both focus values to byte, keeping only their low bits;
            /// focusBottom is passed in the native focusHeight position.
            /// </summary>
            public void SetFocus(int x, int focusTop, int focusBottom)
            {
                NativeInvoker.Check(
                    NativeInvoker.ServiceFeatureImageProcessorParameterSetFocus.Invoke(
                        instance,
                        (ushort)x,
                        (byte)focusTop,
                        (byte)focusBottom));
            }

            public void SetExposure(ushort value)
            {
                NativeInvoker.Check(
                    NativeInvoker.ServiceFeatureImageProcessorParameterSetExposure.Invoke(
                        instance,
                        value));
            }

            public void SetVerticalOffset(sbyte value)
            {
                NativeInvoker.Check(
                    NativeInvoker.ServiceFeatureImageProcessorParameterSetVerticalOffset.Invoke(
                        instance,
                        value));
            }

            /// <summary>
            /// The size is queried for this handle on every call and passed back as the capacity,
            /// so the native side is told exactly how large the buffer is.
            /// </summary>
            public byte[] Dump()
            {
                using (SmartPtr pOutput = new SmartPtr((int)NativeInvoker.ServiceFeatureImageProcessorParameterSize.Invoke(instance)))
                {
                    NativeInvoker.Check(
                        NativeInvoker.ServiceFeatureImageProcessorParameterDump.Invoke(
                            instance,
                            pOutput.Ptr,
                            (uint)pOutput.Size));
                    return pOutput.Dump();
                }
            }

            /// <summary>
            /// Keeps the handle from being deleted twice.
            /// </summary>
            private bool disposedValue = false;

            /// <summary>
            /// The handle is deleted whether this is called from Dispose or from the finalizer; the
            /// Delete status is ignored, so disposal never throws through Check.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    NativeInvoker.ServiceFeatureImageProcessorParameterDelete.Invoke(instance);
                    disposedValue = true;
                }
            }

            /// <summary>
            /// Deletes the handle if Dispose was never called.
            /// </summary>
            ~ImageProcessorParameter()
            {
                Dispose(false);
            }

            // This code added to correctly implement the disposable pattern.
            public void Dispose()
            {
                // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
                Dispose(true);
                // Once the handle is deleted the finalizer has nothing left to do, so it is
                // skipped.
                GC.SuppressFinalize(this);
            }

        }
    }
}
