namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Non-generic view exposing only the UI control.
	/// </summary>
	public interface IDataDemonstration : IDisposable
	{
		Control Control
		{
			get;
		}
	}

	public interface IDataDemonstration<TSetting, TData> : IDataDemonstration, IDisposable
	{
		void Initialize(TSetting value);

		void SetData(TData value);
	}
}
