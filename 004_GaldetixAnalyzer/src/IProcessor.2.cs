namespace Galdetix.Analyzer
{
	using System;
    using System.Windows.Forms;
	using System.Diagnostics;

	/// <summary>
	/// Process output from provider.
	/// </summary>
	public interface IProcessor<TSetting, TData> : IDisposable
	{
        void Activate(IWin32Window owner);

		void StartAndInitialize(TSetting setting);

		void Stop();

		void Process(TData data);

		event Action<ProcessorMessage> Message;

		/// <summary>
		/// Tells the host this processor should be removed.
		/// </summary>
		bool ToRemove
		{
			get;
		}
	}

	public struct ProcessorMessage
	{
		public String Message;
	}

	/// <summary>
	/// Processor that also raises results through Output.
	/// </summary>
	public interface IResultableProcessor<TSetting, TData, TOutput> : IProcessor<TSetting, TData>, IDisposable
	{
		event Action<TOutput> Output;
	}
}
