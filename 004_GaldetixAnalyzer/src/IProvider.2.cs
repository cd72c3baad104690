namespace Galdetix.Analyzer
{
	using System;
    using System.Windows.Forms;

	/// <summary>
	/// Provide data.
	/// </summary>
	public interface IProvider<TSetting, TData> : IDisposable
	{
		/// <summary>
		/// Result is passed into GetSetting and Start as param.
		/// </summary>
		object Prepare();

		/// <summary>
		/// privateObject is handed back unchanged to Start.
		/// </summary>
		TSetting GetSetting(object param, out Object privateObject);

		void Start(object param, Object privateObject);

		void Stop();

		void Pause();

		void SetBackgroundWorker(IBackgroundWorker backgroundWorker);

        Control Navigator
        {
            get;
        }

		event Action<TData> Receive;

		event Action<ProviderMessage> Message;
	}

	public struct ProviderMessage
	{
		public String Message;
	}
}
