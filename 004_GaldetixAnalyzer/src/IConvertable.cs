/*
 * Defines a get/set contract for a held value, and a struct that keeps it in a public field.
 */
namespace Galdetix.Analyzer
{
	public interface IConvertable<T>
	{
		void SetOrigin(T value);
		T GetOrigin();
	}

	public struct Convertable<T> : IConvertable<T>
	{
		public T Origin;

		public void SetOrigin(T value)
		{
			this.Origin = value;
		}

		public T GetOrigin()
		{
			return this.Origin;
		}
	}
}
