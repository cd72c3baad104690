/*
 * Declares a viewer for replayed frames: the generic form takes the session setting once through
 * Initialize, then each frame through SetData, and exposes controls for display.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    public interface IDataDemonstration<TSetting, TData> : IDataDemonstration, IDisposable
    {
        void Initialize(TSetting setting);

        void SetData(TData value);
    }

    public interface IDataDemonstration : IDisposable
    {
        void SetData(object data);

        Control Demonstrator { get; }

        /// <summary>
        /// The UI control the running control shows.
        /// </summary>
        Control Control { get; }
    }
}
