/*
 * Declares the processor contract the form drives: StartAndInitialize with the session setting,
 * Process per data item, then Stop, with ToRemove asking for removal after Stop, plus a variant
 * that raises results.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer
{
    public interface IProcessor<TSetting, TData> : IDisposable
    {
        void StartAndInitialize(TSetting setting);
        
        void Stop();
        
        void Process(TData data);

        void Activate(IWin32Window owner);


        event Action<ProcessorMessage> Message;

        bool ToRemove { get; }
    }

    public struct ProcessorMessage
    {
        public String Message;
    }

    public interface IResultableProcessor<TSetting, TData, TOutput> : IProcessor<TSetting, TData>, IDisposable
    {
        event Action<TOutput> Output;
    }
}
