/*
 * Declares the data source contract: the form calls Prepare, then GetSetting with its result, then
 * Start with the same parameter and the private object GetSetting returned, and Stop at session
 * end; data arrives through Receive.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Analyzer
{
    public interface IProvider<TSetting, TData> : IDisposable
    {
        object Prepare();

        TSetting GetSetting(object param, out object privateObject);
        
        void Start(object param, object privateObject);
        
        void Stop();

        void Pause();
        

        void SetBackgroundWorker(IBackgroundWorker backgroundWorker);


        event Action<TData> Receive;

        event Action<ProviderMessage> Message;


        Control Navigator { get; }
    }

    public struct ProviderMessage
    {
        public String Message;
    }
}
