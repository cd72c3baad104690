/*
 * Immutable pair of polling data type and size, built through Create by
 * DeviceManager.GetPollingDataInformation after the raw type byte is converted to PollingDataType;
 * the size is kept as the uint the device reported.
 */
using System;
using Ot2020.Sdk.Net.NativeInterface;

namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    ///     Interrupt-out报告类型和大小信息
    /// </summary>
    public class PollingDataInformation
    {
        /// <summary>
        ///     轮询数据类型
        /// </summary>
        public readonly PollingDataType Type;
        /// <summary>
        ///     轮询数据大小
        /// 表示设备收到一定量的给定类型数据后提供一个轮询数据； 对于图像数据，获得全图像作为响应数据；
        /// 对于声波数据，一次从内波读声波数据时的数据工作窗口； 对于未定义的数据，ReportSize条款将不可靠。
        /// </summary>
        public readonly uint Size;

        private PollingDataInformation(PollingDataType type, uint size)
        {
            Type = type;
            Size = size;
        }

        public static PollingDataInformation Create(PollingDataType type, uint size)
        {
            return new PollingDataInformation(type, size);
        }
    }
}
