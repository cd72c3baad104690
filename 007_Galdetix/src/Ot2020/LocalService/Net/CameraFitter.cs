/*
 * Wraps a native context built from a touch-screen layout and per-camera calibration blobs, which
 * the constructor copies into unmanaged buffers that live only for the create call. Precalculate
 * sends one pointer per image-processor result and turns the optional native point into a
 * PointU16, or null. Fit takes handles of source collections, forwards native progress and preview
 * callbacks to managed handlers, and copies back as many layout bytes as the native code reports
 * writing. Dispose or finalization deletes the context once.
 */
using System;
using System.Collections.Generic;

namespace Ot2020.LocalService.Net
{
    using Galdetix.Helpers;
    public class CameraFitter : IDisposable
    {
        /// <summary>
        /// This context comes from CameraFitterCreate, is passed to every later native call and is
        /// deleted in Dispose.
        /// </summary>
        private readonly IntPtr handle;
        public CameraFitter(byte[] touchScreenLayout, byte[][] cameraCalibrating)
        {
            // Fit uses this as its output capacity, so it can return at most this many bytes; a
            // null layout gives 0.
            TouchScreenLayoutSize = touchScreenLayout?.Length ?? 0;
            // Every buffer added here is freed as soon as CameraFitterCreate returns, so its
            // pointers are valid only during that call.
            using (var trashCollector = new DisposableCollection())
            {
                var touchScreenMetaData = trashCollector.Add(new SmartPtr(touchScreenLayout));
                var touchScreenLayoutInput = new NativeInvoker.TypelessArrayInput
                {
                    ptr = touchScreenMetaData.Ptr,
                    length = (uint)touchScreenMetaData.Size,
                };
                // cameraCalibrating must not be null, and its count is sent as a byte.
                var cameraCalibratingArrayInput = new NativeInvoker.TypelessArrayInput[cameraCalibrating.Length];
                for (var i = 0; i < cameraCalibrating.Length; ++i)
                {
                    var cameraCalibratingMetaData = trashCollector.Add(new SmartPtr(cameraCalibrating[i]));
                    cameraCalibratingArrayInput[i] = new NativeInvoker.TypelessArrayInput
                    {
                        ptr = cameraCalibratingMetaData.Ptr,
                        length = (uint)cameraCalibratingMetaData.Size,
                    };
                }

                handle = NativeInvoker.CameraFitterCreate.Invoke(
                    touchScreenLayoutInput,
                    (byte)cameraCalibrating.Length,
                    cameraCalibratingArrayInput
                );
            }
        }
        /// <summary>
        /// This is a mutable pair of 16-bit coordinates, used both for precalculated points and for
        /// preview points.
        /// </summary>
        public class PointU16
        {
            public UInt16 X;
            public UInt16 Y;
        }

        public PointU16 Precalculate(byte[][] pImageProcessorResult)
        {
            using (var trashCollector = new DisposableCollection())
            {
                // Only addresses are passed, one per result, with no lengths or count alongside
                // them.
                var data = new IntPtr[pImageProcessorResult.Length];
                for (var i = 0; i < pImageProcessorResult.Length; ++i)
                {
                    var metaData = trashCollector.Add(new SmartPtr(pImageProcessorResult[i]));
                    data[i] = metaData.Ptr;
                }
                
                NativeInvoker.CameraFitterPrecalculate.Invoke(handle, data, out var output);
                // An isExist of 0 means the native side reported no point.
                if (output.isExist == 0)
                {
                    return null;
                }
                return new PointU16
                {
                    X = output.x,
                    Y = output.y,
                };
            }
        }

        public byte[] Fit(
            IntPtr[] collections,
            Action<byte> percentageHandler,
            Action<KeyValuePair<UInt16, PointU16>> previewHandler
        )
        {
            // The output buffer is sized to the layout given to the constructor, and capacity
            // tells the native side that limit.
            using (var resultPointerManager = new SmartPtr(TouchScreenLayoutSize))
            {
                var resultArray = new NativeInvoker.TypelessArrayOutput
                {
                    ptr = resultPointerManager.Ptr,
                    capacity = (uint)resultPointerManager.Size,
                };

                // The native code writes the number of bytes it produced into this 4-byte cell.
                using (var lengthHandle = new SmartPtr(sizeof(UInt32)))
                {
                    resultArray.pLength = lengthHandle.Ptr;

                    // Both destinations are passed as IntPtr.Zero, so the lambdas ignore that
                    // argument and only forward to the optional managed handlers.
                    NativeInvoker.OnProgressHandler innerPercentageProcessor = (
                        destination,
                        percentage
                    ) =>
                    {
                        percentageHandler?.Invoke(percentage);
                    };
                    NativeInvoker.OnPreviewHandler innerPreviewProcessor = (
                        destination,
                        groupIndex,
                        x,
                        y
                    ) =>
                    {
                        previewHandler?.Invoke(new KeyValuePair<ushort, PointU16>(
                            groupIndex,
                            new PointU16
                            {
                                X = x,
                                Y = y
                            }
                        ));
                    };
                    // A nonzero return is treated as failure and yields null without reading the
                    // length cell.
                    if (NativeInvoker.CameraFitterFit.Invoke(
                        handle, 
                        (UInt16)collections.Length, 
                        collections, 
                        resultArray, 
                        IntPtr.Zero, 
                        innerPercentageProcessor, 
                        IntPtr.Zero, 
                        innerPreviewProcessor
                    ) != 0)
                    {
                        return null;
                    }

                    // For example, if the cell holds 1024, the first 1024 bytes of the output
                    // buffer are returned.
                    var dumpLength = BitConverter.ToUInt32(lengthHandle.Dump(), 0);
                    return resultPointerManager.Dump(0, (int)dumpLength);
                }
            }
        }

        private readonly int TouchScreenLayoutSize;


        #region IDisposable
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Dispose and the finalizer both reach this line; the flag stops a second delete
                // of the same handle.
                NativeInvoker.CameraFitterDelete.Invoke(handle);
                disposedValue = true;
            }
        }
        ~CameraFitter()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
