/*
 * Declares delegate types for work with or without one parameter, and a contract that runs such
 * work and then passes its outcome to a callback.
 */
namespace Galdetix.Analyzer
{
	using System;
	using System.Windows.Forms;

	public delegate T Function<T, S>(S param);

	public delegate T Function<T>();

	public interface IBackgroundWorker
	{
		void Invoke<T, S>(Function<T, S> func, S param, Action<T> callback);

		void Invoke<T>(Function<T> func, Action<T> callback);

		void Invoke<S>(Action<S> func, S param, MethodInvoker callback);

		void Invoke(MethodInvoker func, MethodInvoker callback);
	}
}
