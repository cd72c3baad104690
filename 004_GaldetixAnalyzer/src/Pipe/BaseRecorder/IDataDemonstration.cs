using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    /// <summary>
    /// Optional viewer for recorded frames during playback. It is set up once per run through
    /// Initialize.
    /// </summary>
    public interface IDataDemonstration<TSetting, TData> : IDataDemonstration, IDisposable
    {
        void Initialize(TSetting setting);
    }

    public interface IDataDemonstration
    {
        /// <summary>
        /// Takes an object, so it can be called without knowing the data type.
        /// </summary>
        void SetData(object data);

        Control Demonstrator { get; }
    }
}
