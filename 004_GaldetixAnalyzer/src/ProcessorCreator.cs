/*
 * Base for processor factories, giving a null default control, a dispose pattern that runs once,
 * and helpers that run work through an optional background worker. SetBackgroundWorker stores the
 * worker. Until it is called, or after null is passed, each Invoke helper runs the function
 * synchronously on the calling thread and then calls its callback. Subclasses implement Create and
 * may override Dispose(bool), calling the base version so that IsDisposed becomes true.
 */
namespace Galdetix.Analyzer
{
	using System;
	using System.Windows.Forms;

	public abstract class ProcessorCreator<TSetting, TData> : IProcessorCreator<TSetting, TData>
	{
		#region Properties
		/// <summary>
		/// Null until SetBackgroundWorker is called. It decides whether the Invoke helpers hand
		/// work to the worker or run it inline.
		/// </summary>
		private IBackgroundWorker backgroundWorker;

		private bool isDisposed = false;

		protected bool IsDisposed
		{
			get
			{
				return this.isDisposed;
			}
		}

		#endregion

		#region Functions
		public abstract IProcessor<TSetting, TData> Create();

		public virtual Control Control
		{
			get
			{
				return null;
			}
		}

		#region IDisposable implementation
		protected virtual void Dispose(bool disposing)
		{
			this.isDisposed = true;
		}

		public void Dispose()
		{
			// After the first call isDisposed is true, so any later Dispose calls do nothing.
			if (!this.isDisposed)
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
		#endregion

		#region IProcessorCreator implementation
		public void SetBackgroundWorker(IBackgroundWorker backgroundWorker)
		{
			this.backgroundWorker = backgroundWorker;
		}
		#endregion

		#region TransAction help functions

		protected void Invoke<T, S>(Function<T, S> func, S param, Action<T> callback)
		{
			if (backgroundWorker != null)
			{
				backgroundWorker.Invoke<T, S>(func, param, callback);
			}
			else
			{
				// With no worker, a null func means nothing runs and the callback is skipped as
				// well. Otherwise the func's result goes straight to the callback on the same
				// thread.
				if (func != null)
				{
					T result = func(param);
					if (callback != null)
					{
						callback(result);
					}
				}
			}
		}

		protected void Invoke<T>(Function<T> func, Action<T> callback)
		{
			if (backgroundWorker != null)
			{
				backgroundWorker.Invoke<T>(func, callback);
			}
			else
			{
				// The same inline fallback applies to each overload, with or without a parameter
				// and a result.
				if (func != null)
				{
					T result = func();
					if (callback != null)
					{
						callback(result);
					}
				}
			}
		}

		protected void Invoke<S>(Action<S> func, S param, MethodInvoker callback)
		{
			if (backgroundWorker != null)
			{
				backgroundWorker.Invoke<S>(func, param, callback);
			}
			else
			{
				if (func != null)
				{
					func(param);
					if (callback != null)
					{
						callback();
					}
				}
			}
		}

		protected void Invoke(MethodInvoker func, MethodInvoker callback)
		{
			if (backgroundWorker != null)
			{
				backgroundWorker.Invoke(func, callback);
			}
			else
			{
				if (func != null)
				{
					func();
					if (callback != null)
					{
						callback();
					}
				}
			}
		}
		#endregion

		#endregion
	}
}
