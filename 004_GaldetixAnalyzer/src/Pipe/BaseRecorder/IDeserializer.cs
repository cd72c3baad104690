/*
 * Contract that turns a byte array back into a data value.
 */
namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
	public interface IDeserializer<TData>
	{
		TData Deserialize(byte[] data);
	}
}
