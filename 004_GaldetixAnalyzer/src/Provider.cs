/*
 * Base class for providers that stores the background adapter, implements Receive and Message with
 * lock-free add and remove, and offers Invoke helpers that run work through the adapter, or inline
 * when none is set. Derived providers override Prepare, GetSetting and the lifecycle methods and
 * raise data with OnReceived. Dispose runs Dispose(true) at most once, guarded by a flag the
 * virtual Dispose sets.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Galdetix.Analyzer
{
    public abstract class Provider<TSetting, TData> : IProvider<TSetting, TData>
    {
        /// <summary>
        /// Set by the form for each instance it creates in LoadPlugin; null until then.
        /// </summary>
        private IBackgroundWorker backgroundWorker;

        /// <summary>
        /// Backing delegates for the two events, changed only through the compare-and-swap loops
        /// below.
        /// </summary>
        private Action<TData> receive;
        private Action<ProviderMessage> message;


        public abstract object Prepare();

        public abstract TSetting GetSetting(object param, out object privateObject);


        public Provider()
        { }


        public virtual void Start(object param, object privateObject)
        { }

        public virtual void Stop()
        { }

        public virtual void Pause()
        { }

        public void SetBackgroundWorker(IBackgroundWorker backgroundWorker)
        {
            this.backgroundWorker = backgroundWorker;
        }


        public virtual Control Navigator
        {
            get { return null; }
        }

        /// <summary>
        /// Each add builds a new combined delegate from a snapshot and publishes it only if the
        /// field still holds that snapshot; if another thread changed the field in between,
        /// CompareExchange returns that other value and the loop retries with a fresh snapshot.
        /// Delegates are immutable, so readers never see a half-built list.
        /// </summary>
        public event Action<TData> Receive
        {
            add
            {
                Action<TData> original;
                Action<TData> exchange;
                do
                {
                    original = receive;
                    exchange = (Action<TData>)Delegate.Combine(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref receive, exchange, original) != original);
            }
            remove
            {
                Action<TData> original;
                Action<TData> exchange;
                do
                {
                    original = receive;
                    // Removing a handler that is not attached leaves the delegate unchanged, so
                    // the swap succeeds and nothing else happens.
                    exchange = (Action<TData>)Delegate.Remove(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref receive, exchange, original) != original);
            }
        }

        /// <summary>
        /// Same compare-and-swap scheme as Receive, applied to the message delegate.
        /// </summary>
        public event Action<ProviderMessage> Message
        {
            add
            {
                Action<ProviderMessage> original;
                Action<ProviderMessage> exchange;
                do
                {
                    original = message;
                    exchange = (Action<ProviderMessage>)Delegate.Combine(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref message, exchange, original) != original);
            }
            remove
            {
                Action<ProviderMessage> original;
                Action<ProviderMessage> exchange;
                do
                {
                    original = message;
                    exchange = (Action<ProviderMessage>)Delegate.Remove(original, value);
                }
                while ((object)Interlocked.CompareExchange(ref message, exchange, original) != original);
            }
        }

        /// <summary>
        /// With an adapter, the call is forwarded and the adapter decides the threading; without
        /// one, func runs on the calling thread and callback gets its result right away. With no
        /// adapter and a null func, neither step runs.
        /// </summary>
        protected void Invoke<T, S>(Function<T, S> func, S param, Action<T> callback)
        {
            if (backgroundWorker != null)
            {
                backgroundWorker.Invoke(func, param, callback);
            }
            else if (func != null)
            {
                var result = func(param);
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        /// <summary>
        /// Same routing for a parameterless function.
        /// </summary>
        protected void Invoke<T>(Function<T> func, Action<T> callback)
        {
            if (backgroundWorker != null)
            {
                backgroundWorker.Invoke(func, callback);
            }
            else if (func != null)
            {
                var result = func();
                if (callback != null)
                {
                    callback(result);
                }
            }
        }

        /// <summary>
        /// Same routing for work without a result; callback runs after func and receives nothing.
        /// </summary>
        protected void Invoke<S>(Action<S> func, S param, MethodInvoker callback)
        {
            if (backgroundWorker != null)
            {
                backgroundWorker.Invoke(func, param, callback);
            }
            else if (func != null)
            {
                func(param);
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Same routing for parameterless work without a result.
        /// </summary>
        protected void Invoke(MethodInvoker func, MethodInvoker callback)
        {
            if (backgroundWorker != null)
            {
                backgroundWorker.Invoke(func, callback);
            }
            else if (func != null)
            {
                func();
                if (callback != null)
                {
                    callback();
                }
            }
        }

        protected void OnReceived(TData data)
        {
            // The field is read once, so a handler removed meanwhile on another thread is no
            // problem.
            receive?.Invoke(data);
        }


        /// <summary>
        /// Overrides must call the base so the flag is set and Dispose does not run the cleanup
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            isDisposed = true;
        }


        #region Read only code

        private bool isDisposed;

        public void Dispose()
        {
            if (!isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Raises Message when at least one handler is attached.
        /// </summary>
        protected void OnMessaged(ProviderMessage message)
        {
            if (this.message != null)
            {
                this.message(message);
            }
        }

        #endregion
    }
}
