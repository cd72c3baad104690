/*
 * Wraps a native image-processing context created for a fixed width and height. The constructor
 * first asks the library for the size of one result, then copies the parameter bytes to unmanaged
 * memory just for the create call and keeps the returned handle. Process copies an image in, lets
 * the native code fill a result buffer of that size and returns a managed copy. Disposal deletes
 * the context once.
 */
using Galdetix.Helpers;
using System;

namespace Ot2020.LocalService.Net
{

    public class ImageProcessor : IDisposable
    {
        private readonly int resultSize;

        public ImageProcessor(UInt16 width, UInt16 height, byte[] parameters)
        {
            // The size is queried before creation, and every Process result has exactly this many
            // bytes.
            resultSize = (int)NativeInvoker.ImageProcessorResultSize.Invoke();

            using (var pointer = new SmartPtr(parameters))
            {
                NativeInvoker.TypelessArrayInput input = new NativeInvoker.TypelessArrayInput
                {
                    ptr = pointer.Ptr,
                    length = (uint)pointer.Size,
                };

                handle = NativeInvoker.ImageProcessorCreate.Invoke(width, height, input);
            }
        }
        public byte[] Process(byte[] image)
        {
            using (var inputSmartPtr = new SmartPtr(image))
            {
                NativeInvoker.TypelessArrayInput input = new NativeInvoker.TypelessArrayInput
                {
                    ptr = inputSmartPtr.Ptr,
                    length = (uint)inputSmartPtr.Size,
                };

                // The result buffer is not cleared first, so its contents are whatever the native
                // call writes into it.
                using (var output = new SmartPtr(resultSize))
                {
                    NativeInvoker.ImageProcessorProcess.Invoke(handle, input, output.Ptr);
                    return output.Dump();
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue;
        private readonly IntPtr handle;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Dispose and the finalizer both reach this line; disposedValue keeps the handle
                // from being deleted twice.
                NativeInvoker.ImageProcessorDelete.Invoke(handle);
                disposedValue = true;
            }
        }
        ~ImageProcessor()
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
