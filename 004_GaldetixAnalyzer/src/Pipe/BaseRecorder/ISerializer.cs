/*
 * Contract that turns a data value into bytes and reports a buffer length.
 */
namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
	public interface ISerializer<TData>
	{
		uint BufferLength
		{
			get;
		}

		byte[] Serialize(TData data);
	}
}
