/*
 * Collects disposable objects so one using block can release them together. Add returns the item
 * it stored, and the first Dispose call disposes each non-null entry in insertion order and then
 * empties the list.
 */
namespace Galdetix.Helpers {
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	public class DisposableCollection : IDisposable {
		private readonly List<IDisposable> content;
		private readonly IntPtr value = IntPtr.Zero;

		private bool isDisposed;

		public DisposableCollection() {
			content = new List<IDisposable>();
		}

		public T Add<T>(T item)
		where T : IDisposable {
			content.Add(item);
			return item;
		}

		public void Dispose() {
			Dispose(true);
		}

		~DisposableCollection() {
			Dispose(false);
		}

		void Dispose(Boolean disposing) {
			if (isDisposed) {
				return;
			}
			// The flag is set before the loop, so later calls, including the finalizer's, return
			// at once.
			isDisposed = true;
			foreach (var i in content) {
				if(i != null) {
					i.Dispose();
				}
			}
			content.Clear();

			if (value != IntPtr.Zero) {
				Marshal.FreeHGlobal(value);
			}
		}
	}
}
