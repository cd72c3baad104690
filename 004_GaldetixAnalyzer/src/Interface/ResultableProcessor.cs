/*
 * Base processor that adds an Output event; derived classes call OnOutput to raise it, which does
 * nothing when no handler is attached.
 */
using System;

namespace Galdetix.Analyzer.Interface
{
    public abstract class ResultableProcessor<TSetting, TData, TOutput> : Processor<TSetting, TData>, IResultableProcessor<TSetting, TData, TOutput>
    {
        public event Action<TOutput> Output;

        protected void OnOutput(TOutput data)
        {
            if (Output != null)
            {
                Output(data);
            }
        }
    }
}
