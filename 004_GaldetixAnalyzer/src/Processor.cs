/*
 * Base class for processors that supplies an empty Activate, a ToRemove that returns false, the
 * Message event, and a Dispose that runs Dispose(true) only once, guarded by a flag the virtual
 * Dispose sets.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer
{
    public abstract class Processor<TSetting, TData> : IProcessor<TSetting, TData>
    {
        public abstract void StartAndInitialize(TSetting setting);
        
        public abstract void Stop();
        
        public abstract void Process(TData data);

        public virtual void Activate(IWin32Window owner)
        { }
        

        #region Read only code

        public event Action<ProcessorMessage> Message;

        public virtual bool ToRemove
        {
            get { return false; }
        }

        /// <summary>
        /// Overrides must call the base so the flag is set; otherwise a later Dispose call runs the
        /// cleanup again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            isDisposed = true;
        }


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
        /// Raises Message when at least one handler is attached, such as the form's OnMessaged.
        /// </summary>
        protected void OnMessaged(ProcessorMessage message)
        {
            if (Message != null)
            {
                Message(message);
            }
        }

        #endregion
    }
}
