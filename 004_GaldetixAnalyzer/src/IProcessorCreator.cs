/*
 * Contract for a disposable factory that exposes a settings control, accepts a background worker
 * and builds processors.
 */
namespace Galdetix.Analyzer
{
	using System;
	using System.Windows.Forms;

	public interface IProcessorCreator<TSetting, TData> : IDisposable
	{
		Control Control
		{
			get;
		}

		void SetBackgroundWorker(IBackgroundWorker backgroundWorker);

		IProcessor<TSetting, TData> Create();
	}
}
