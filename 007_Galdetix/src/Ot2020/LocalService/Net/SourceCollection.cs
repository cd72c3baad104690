/*
 * Wraps a native source collection created for one fit type and camera count. FitType values pass
 * through a lookup table to the native byte codes, and any value not in the table maps to Unknown.
 * AddItem copies each byte array into unmanaged memory only for the duration of the native add
 * call. GetHandle exposes the context so it can be passed to CameraFitter.Fit, and disposal
 * deletes the context once.
 */
using Galdetix.Helpers;
using System;



namespace Ot2020.LocalService.Net
{
    public class SourceCollection : IDisposable
    {

        public enum FitType
        {
            Unknown,
            Straight,
            Vertical,
            Horizontal
        }

        #region Adaptor

        private static readonly Map[] map = new[]
        {
            new Map(FitType.Unknown,    NativeInvoker.CameraFitterSourceCollectionType.Unknown),
            new Map(FitType.Straight,   NativeInvoker.CameraFitterSourceCollectionType.Straight),
            new Map(FitType.Vertical,   NativeInvoker.CameraFitterSourceCollectionType.Vertical),
            new Map(FitType.Horizontal, NativeInvoker.CameraFitterSourceCollectionType.Horizontal),
        };

        private struct Map
        {
            public readonly FitType FitType;
            public readonly byte NativeValue;
            public Map(FitType fitType, byte nativeValue)
            {
                FitType = fitType;
                NativeValue = nativeValue;
            }
        }

        /// <summary>
        /// This is a linear scan over four entries; an out-of-range cast such as (FitType)7 matches
        /// nothing and maps to Unknown, which is 0.
        /// </summary>
        private static byte convertToNative(FitType value)
        {
            foreach (var i in map)
            {
                if (value == i.FitType)
                {
                    return i.NativeValue;
                }
            }
            return NativeInvoker.CameraFitterSourceCollectionType.Unknown;
        }
        #endregion



        public SourceCollection(FitType type, byte cameraCount)
        {
            // The handle is created once here and used by AddItem and GetHandle until Dispose.
            handle = NativeInvoker.CameraFitterSourceCollectionCreate.Invoke(convertToNative(type), cameraCount);
        }


        public void AddItem(byte[][] data)
        {

            using (var trashCollection = new DisposableCollection())
            {
                // Each array gets one pointer; a null element becomes a zero pointer, because
                // SmartPtr allocates nothing for it.
                IntPtr[] nativeDataPtr = new IntPtr[data.Length];
                for (var i = 0; i < data.Length; ++i)
                {
                    var pointer = trashCollection.Add(new SmartPtr(data[i]));
                    nativeDataPtr[i] = pointer.Ptr;
                }
                // The copied buffers are freed when the using ends, so the pointers are valid only
                // during this call.
                NativeInvoker.CameraFitterSourceCollectionAddItem.Invoke(this.handle, nativeDataPtr);
            }
        }

        /// <summary>
        /// The handle is valid only until Dispose, so any Fit call that uses it must finish first.
        /// </summary>
        public IntPtr GetHandle()
        {
            return handle;
        }

        #region IDisposable

        private bool disposedValue;
        private readonly IntPtr handle;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Dispose and the finalizer both reach this line; disposedValue stops a second
                // delete.
                NativeInvoker.CameraFitterSourceCollectionDelete.Invoke(handle);
                disposedValue = true;
            }
        }

        ~SourceCollection()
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
