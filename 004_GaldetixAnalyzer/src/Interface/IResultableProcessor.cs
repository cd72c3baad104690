/*
 * Processor contract that also raises each produced result through an Output event.
 */
using System;

namespace Galdetix.Analyzer.Interface
{
    public interface IResultableProcessor<TSetting, TData, TOutput> : IProcessor<TSetting, TData>
    {
        event Action<TOutput> Output;
    }
}
