namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     轮询数据类型
    /// </summary>
    public enum PollingDataType
    {
        Unknown,
        Image,
        SoundWave,
    }
}
