namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     数据编码规则
    /// </summary>
    public enum ByteOrder
    {
        Unknown,
        LittleEndian,
        BigEndian,
    }
}
