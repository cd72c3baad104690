/*
 * Immutable set of per-path limits: a response delay in microseconds and four payload size limits.
 * DeviceManager caches one per component when it opens the device and sizes its transfers from it.
 * GetImage uses MaxInDataContentSize as its chunk size, ReadDataPartition rounds that limit down
 * to whole read units, and WriteDataPartition rounds MaxOutSetContentSize less 8 down to whole
 * write units.
 */
using Ot2020.Sdk.Net.NativeInterface;

namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     各通信路径延迟及支持接口信息
    /// </summary>
    public class PathInformation
    {
        /// <summary>
        ///     连接响应延迟
        /// 作为一次命令的响应用时（微秒） 设备可用状态下响应延迟取该最大值的 1/128 时间保持激活状态。
        /// 注意：因为PC多件的执行流程不可测，此值需要设置余量。
        /// </summary>
        public readonly ushort ResponseDelayUs;
        /// <summary>
        ///     最大get响应结果
        /// </summary>
        public readonly uint MaxOutGetContentSize;
        /// <summary>
        ///     最大set数据报文
        /// </summary>
        public readonly uint MaxOutSetContentSize;
        /// <summary>
        ///     MaxOutGetContentSize 和 MaxOutSetContentSize中的较大值
        /// </summary>
        public readonly uint MaxOutExchangeContentSize;
        /// <summary>
        ///     获取原始图像数据或交换区数据时，max报文中in数据载荷是响应GetImageData或SwapRead的载荷范围.各公共api同理
        /// </summary>
        public readonly uint MaxInDataContentSize;

        /// <summary>
        /// Takes the values in the order of the GetPathInformation out parameters and stores them
        /// unchanged.
        /// </summary>
        public static PathInformation Create(ushort responseDelayUs, uint maxOutGetContentSize, uint maxOutSetContentSize, uint maxOutExchangeContentSize, uint maxInDataContentSize)
        {
            return new PathInformation(responseDelayUs, maxOutGetContentSize, maxOutSetContentSize, maxOutExchangeContentSize, maxInDataContentSize);
        }
        private PathInformation(ushort responseDelayUs, uint maxOutGetContentSize, uint maxOutSetContentSize, uint maxOutExchangeContentSize, uint maxInDataContentSize)
        {

            ResponseDelayUs = responseDelayUs;
            MaxOutGetContentSize = maxOutGetContentSize;
            MaxOutSetContentSize = maxOutSetContentSize;
            MaxOutExchangeContentSize = maxOutExchangeContentSize;
            MaxInDataContentSize = maxInDataContentSize;
        }

    }
}
