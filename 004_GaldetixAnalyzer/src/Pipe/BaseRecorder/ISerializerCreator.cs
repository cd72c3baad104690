/*
 * Contract that builds a serializer from a setting and also hands back that setting in serialized
 * form.
 */
namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
	public interface ISerializerCreator<TSetting, TData>
	{
		ISerializer<TData> Create(TSetting setting, out byte[] serializedSetting);
	}
}
