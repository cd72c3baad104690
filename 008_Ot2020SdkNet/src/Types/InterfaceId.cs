namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     组件接口标识（TypeConverter 映射为原生接口编号）
    /// </summary>
    public enum InterfaceId
    {
        Root,
        DataHolder,
        Storage,
        ImageCollector,
        TouchProcessor,
        SwapableMemory,
        Cross0,
        Cross1,
        Pollable,
        PollingForwarder,
    }
}
