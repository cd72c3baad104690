/*
 * Wraps one opened device handle and exposes its commands as methods. Most methods pass the handle
 * and a component or path index to an Invoker binding, then pass the returned status to
 * Ot2020Exception.Check. Construction opens the device by its enumerated path, reads the component
 * count and caches one PathInformation per component. The chunked transfers GetImage,
 * ReadDataPartition and WriteDataPartition size their blocks from that cache, so their index must
 * be below that count. Interrupt registers receive callbacks on the same handle, and Dispose or
 * the finalizer closes the handle.
 */
using Galdetix.Helpers;
using Ot2020.Sdk.Net.Exceptions;
using Ot2020.Sdk.Net.NativeInterface;
using Ot2020.Sdk.Net.Types;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ot2020.Sdk.Net
{
    /// <summary>
    /// Instances come only from Create, since both constructors are private; the handle opened
    /// there is closed by Dispose or, if Dispose is never called, by the finalizer.
    /// </summary>
    public class DeviceManager : IDisposable
    {
        /// <summary>
        /// Device handle set by the open call in the constructor; being readonly, it is the same
        /// value for every command and for each Interrupt that copies it.
        /// </summary>
        private readonly IntPtr handle;
        /// <summary>
        /// Holds one entry per component, filled in index order by the constructor, so
        /// pathInformation[i] belongs to component i; an index at or past the count throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        private List<PathInformation> pathInformation;

        /// <summary>
        /// >列出所有连接的OT2020（唯一记录）
        /// </summary>
        /// <returns>已连接的设备列表</returns>
        public static IEnumerable<DeviceDescription> Enumerate() => Invoker.EnumerateDevices();

        /// <summary>
        /// A null description gives a null result rather than an exception; otherwise the device at
        /// description.Path is opened, and any failure from the open or the component probe leaves
        /// the constructor as an exception.
        /// </summary>
        public static DeviceManager Create(DeviceDescription description)
        {
            if (description == null)
            {
                return null;
            }
            return new DeviceManager(description.Path);
        }

        private DeviceManager()
        {

        }

        private DeviceManager(string path)
        {
            byte componentCount;

            // The path is turned into an unmanaged string only for the open call and released when
            // this using block ends.
            using (var pathPtr = TypeConverter.StringToPtr(path))
            {
                var result = Invoker.Ot2020OpenDevice.Invoke(pathPtr.GetPtr(), out handle);
                // The status is checked outside the try below, so only failures after the open
                // reach the close in the catch.
                Ot2020Exception.Check(result);
            }

            try
            {
                // The count is asked for under index 0, and each component from 0 to count - 1
                // then gets its path information in turn.
                Ot2020Exception.Check(Invoker.Ot2020GetComponentCount.Invoke(handle, 0, out componentCount));
                pathInformation = new List<PathInformation>(componentCount);
                for (byte i = 0; i < componentCount; i++)
                {
                    var info = GetPathInformation(i);
                    pathInformation.Add(info);
                }
            }
            catch
            {
                // A throwing constructor returns no object the caller could dispose, so the open
                // handle is closed here before the same exception is rethrown.
                Invoker.Ot2020CloseDevice.Invoke(handle);
                throw;
            }
        }

        #region Query Component and Information

        /// <summary>
        ///     >获取路径信息
        /// </summary>
        /// <remarks>
        /// 当前支持最大32条路径（local）。
        /// 这些路径的传输速率相同。
        /// </remarks>
        /// <param name="index">>路径索引</param>
        /// <returns>路径信息</returns>
        public PathInformation GetPathInformation(byte index)
        {
            ushort responseDelayUs;
            uint maxOutGetContentSize, maxOutSetContentSize, maxOutExchangeContentSize, maxInDataContentSize;
            // The second argument is fixed at 0 and the path is picked by index; the five out
            // values go to PathInformation.Create in the same order.
            var result = Invoker.Ot2020GetPathInformation.Invoke(handle, 0, index, out responseDelayUs, out maxOutGetContentSize, out maxOutSetContentSize, out maxOutExchangeContentSize, out maxInDataContentSize);
            Ot2020Exception.Check(result);
            return PathInformation.Create(responseDelayUs, maxOutGetContentSize, maxOutSetContentSize, maxOutExchangeContentSize, maxInDataContentSize);
        }

        /// <summary>
        ///     >交换成像结果
        /// </summary>
        /// <param name="index">>路径索引</param>
        /// <returns>成像结果</returns>
        public byte[] ExchangeImageResult(byte index)
        {
            // Fixed 128-byte unmanaged buffer, released when the method returns; its size goes to
            // the call as a byte limit for the reply.
            using var buffer = new SmartPtr(128);
            byte bytesWritten;
            var result = Invoker.Ot2020ExchangeImageResult.Invoke(handle, index, buffer.Ptr, (byte)buffer.Size, out bytesWritten);
            // Here a nonzero status is not passed to Check but turned into a null return, so
            // callers test for null instead of catching.
            if (result != 0)
            {
                return null;
            }
            else
            {
                // Only the bytesWritten bytes the call reported are copied out, for example 40 of
                // the 128.
                return buffer.Dump(0, bytesWritten);
            }
        }

        /// <summary>
        ///     >获取固件版本
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>固件版本号</returns>
        public FirmwareVersion GetFirmwareVersion(byte index)
        {
            char type;
            byte major, minor;
            ushort build, revision;
            var result = Invoker.Ot2020GetFirmwareVersion.Invoke(handle, index, out type, out major, out minor, out build, out revision);
            Ot2020Exception.Check(result);
            return FirmwareVersion.Create(type, major, minor, build, revision);
        }

        /// <summary>
        ///     >是否支持该组件
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">>组件标识</param>
        /// <returns>支持情况（true 表示支持，false 表示不支持）</returns>
        public bool CheckInterface(byte index, InterfaceId value)
        {
            bool support;
            // TypeConverter maps the InterfaceId value to the form the call takes before it is
            // sent.
            var result = Invoker.Ot2020CheckInterface.Invoke(handle, index, TypeConverter.InterfaceId(value), out support);
            Ot2020Exception.Check(result);
            return support;
        }

        /// <summary>
        ///     >组件数量
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>根设备下的组件数量</returns>
        public byte GetComponentCount(byte index)
        {
            byte count;
            var result = Invoker.Ot2020GetComponentCount.Invoke(handle, index, out count);
            Ot2020Exception.Check(result);
            return count;
        }

        /// <summary>
        ///     >获取组件UUID（[Cid v1](https://tools.ietf.org/html/rfc4122)）
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>UUID</returns>
        public byte[] GetComponentUuid(byte index)
        {
            // A 16-byte buffer receives the UUID; the returned array holds only the byte count
            // reported in response.
            using var uuid = new SmartPtr(16);
            byte response;
            var result = Invoker.Ot2020GetComponentUuid.Invoke(handle, index, (byte)uuid.Size, uuid.Ptr, out response);
            Ot2020Exception.Check(result);
            return uuid.Dump(0, response);
        }

        /// <summary>
        ///     >设备成像结果Trigger
        /// </summary>
        /// <param name="index">>组件索引</param>
        public void TriggerAll(byte index)
        {
            var result = Invoker.Ot2020TriggerAll.Invoke(handle, index);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >获取图像信息
        /// </summary>
        /// <param name="index">>组件索引</param>
        public ImageInformation GetImageInformation(byte index)
        {
            byte bytesPerPixel;
            ushort width, height;
            var result = Invoker.Ot2020GetImageInformation.Invoke(handle, index, out bytesPerPixel, out width, out height);
            Ot2020Exception.Check(result);
            return ImageInformation.Create(bytesPerPixel, width, height);
        }

        /// <summary>
        ///     >获取声波处理信息
        /// </summary>
        /// <param name="index">>组件索引</param>
        public SoundWaveInformation GetSoundWaveInformation(byte index)
        {
            byte bytesPerSample, byteOrder;
            uint minValue, maxValue;
            ushort samplesPerFrame;
            var result = Invoker.Ot2020GetSoundWaveInformation.Invoke(handle, index, out bytesPerSample, out samplesPerFrame, out minValue, out maxValue, out byteOrder);
            Ot2020Exception.Check(result);
            // The byte order arrives as a raw byte and is converted with the ByteOrder extension
            // before the result is built.
            return SoundWaveInformation.Create(bytesPerSample, samplesPerFrame, minValue, maxValue, byteOrder.ByteOrder());
        }

        /// <summary>
        ///     >获取片上资源ID系统为声波处理器参数
        /// </summary>
        /// <param name="index">>组件索引</param>
        public byte GetDataPartitionIdSoundWaveProcessorParameter(byte index)
        {
            byte dataPartitionId;
            var result = Invoker.Ot2020GetDataPartitionIdSoundWaveProcessorParameter.Invoke(handle, index, out dataPartitionId);
            Ot2020Exception.Check(result);
            return dataPartitionId;
        }
        #endregion


        #region Image View

        /// <summary>
        ///     >获取图像
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="length">>数据长度</param>
        /// <returns>原始图像数据缓冲区</returns>
        public byte[] GetImage(byte index, uint length, ProgressHandler progress = null)
        {
            // The chunk size comes from the cached path information of this index, so index must
            // be below the component count.
            var path = pathInformation[index];
            var image = new byte[length];
            // One unmanaged buffer of MaxInDataContentSize bytes is reused for every chunk and
            // released after the loop.
            using (var buffer = new SmartPtr((int)path.MaxInDataContentSize))
            {
                uint received = 0;
                while (received < length)
                {
                    uint dataCount;
                    // Each request starts at received and asks for the smaller of a full chunk and
                    // what is left: with length 1000 and a 256-byte limit the requests are 256,
                    // 256, 256 and 232 bytes at 0, 256, 512 and 768.
                    var result = Invoker.Ot2020GetImageData.Invoke(handle, index, received, Math.Min(path.MaxInDataContentSize, length - received), buffer.Ptr, out dataCount);
                    Ot2020Exception.Check(result);
                    // A zero-length answer ends the loop early, as in SwapRead. The returned array
                    // then keeps zeros past what was received.
                    if (dataCount == 0)
                    {
                        break;
                    }
                    buffer.DumpTo(image, (int)received, (int)dataCount);
                    received += dataCount;
                    // progress gets the bytes received so far and the total after each chunk; a
                    // length of 0 skips the loop and returns an empty array without calling it.
                    progress?.Invoke(received, length);
                }
            }
            return image;
        }

        #endregion


        #region Focus

        /// <summary>
        ///     >获取垂直方向上的焦距偏移
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>垂直方向上的焦距偏移</returns>
        public sbyte GetVerticalOffset(byte index)
        {
            sbyte value;
            var result = Invoker.Ot2020GetVerticalOffset.Invoke(handle, index, out value);
            Ot2020Exception.Check(result);
            return value;
        }

        /// <summary>
        ///     >设置垂直方向上的焦距偏移
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">>与垂直方向上的焦距偏移</param>
        public void SetVerticalOffset(byte index, sbyte value)
        {
            var result = Invoker.Ot2020SetVerticalOffset.Invoke(handle, index, value);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >获取曝光时间
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>曝光时间</returns>
        public ushort GetExposure(byte index)
        {
            ushort value;
            var result = Invoker.Ot2020GetExposure.Invoke(handle, index, out value);
            Ot2020Exception.Check(result);
            return value;
        }

        /// <summary>
        ///     >设置曝光时间
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">>曝光时间</param>
        public void SetExposure(byte index, ushort value)
        {
            var result = Invoker.Ot2020SetExposure.Invoke(handle, index, value);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >获取照明灯状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>照明灯是否开启</returns>
        public bool GetLightSource(byte index)
        {
            byte value;
            var result = Invoker.Ot2020GetLightSource.Invoke(handle, index, out value);
            Ot2020Exception.Check(result);
            // Any nonzero byte reads as on, while SetLightSource writes exactly 1 or 0.
            return value != 0;
        }

        /// <summary>
        ///     >设置照明灯状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">>照明灯是否开启</param>
        public void SetLightSource(byte index, bool value)
        {
            var result = Invoker.Ot2020SetLightSource.Invoke(handle, index, value ? (byte)1 : (byte)0);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >获取诊断模式状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>诊断模式是否开启</returns>
        public bool GetDiagnosis(byte index)
        {
            byte value;
            var result = Invoker.Ot2020GetDiagnosis.Invoke(handle, index, out value);
            Ot2020Exception.Check(result);
            return value != 0;
        }

        /// <summary>
        ///     >设置诊断模式状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">>诊断模式是否开启</param>
        public void SetDiagnosis(byte index, bool value)
        {
            var result = Invoker.Ot2020SetDiagnosis.Invoke(handle, index, value ? (byte)1 : (byte)0);
            Ot2020Exception.Check(result);
        }
        #endregion


        #region Data Partition

        /// <summary>
        ///     >获取所有片上资源ID
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>片上资源ID数组</returns>
        public byte[] GetAllDataPartitions(byte index)
        {
            // The buffer length goes to the call as a byte, so 255 is the largest list one call
            // can return; finally releases the buffer even when Check throws.
            var bufferLength = (byte)255;
            var buffer = Marshal.AllocHGlobal(bufferLength);
            try
            {
                byte dataPartitionIdCount;
                var result = Invoker.Ot2020GetAllDataPartitionId.Invoke(handle, index, buffer, bufferLength, out dataPartitionIdCount);
                Ot2020Exception.Check(result);
                // Only dataPartitionIdCount bytes are copied, so the array length equals the
                // number of IDs reported.
                var managedArray = new byte[dataPartitionIdCount];
                Marshal.Copy(buffer, managedArray, 0, managedArray.Length);
                return managedArray;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        ///     >读取数据分区
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="id">>数据分区Id</param>
        /// <returns>数据分区内容</returns>
        public byte[] ReadDataPartition(byte index, byte id, ProgressHandler progress = null)
        {
            // Diagnosis mode is switched on for this component before reading and off after the
            // last region, so a mode set earlier with SetDiagnosis ends up off.
            var result = Invoker.Ot2020SetDiagnosis.Invoke(handle, index, 1);
            Ot2020Exception.Check(result);

            ushort regionSize, regionCount, readUnitSize;
            // The partition is regionCount regions of regionSize bytes each, read in multiples of
            // readUnitSize; a readUnitSize of 0 makes the divisions below throw
            // DivideByZeroException.
            result = Invoker.Ot2020GetDataPartitionInformation.Invoke(handle, index, id, out regionSize, out regionCount, out readUnitSize);
            Ot2020Exception.Check(result);

            // The result is laid out region after region, so region i starts at i * regionSize.
            var total = (int)(regionSize * regionCount);
            var value = new byte[total];

            // Rounds the path's input payload limit down to whole read units, for example a
            // 250-byte limit with 16-byte units gives 240.
            var blockSize = pathInformation[index].MaxInDataContentSize / readUnitSize * readUnitSize; // align with readUnitSize

            for (int i = 0; i < regionCount; i++)
            {
                // offset counts bytes within region i and restarts at 0 for each region.
                ushort offset = 0;
                while (offset < regionSize)
                {
                    // Realigns to a unit boundary when the previous read ended mid-unit: after 250
                    // bytes with 16-byte units, the next read starts again at 240.
                    offset = (ushort)(offset / readUnitSize * readUnitSize);
                    // Asks for the rest of the region rounded up to whole units, capped at
                    // blockSize: with regionSize 600, 16-byte units and blockSize 240, offsets 0
                    // and 240 ask for 240 bytes and offset 480 asks for 128 to cover the last 120.
                    var length = (regionSize - offset + readUnitSize - 1) / readUnitSize * readUnitSize;
                    if (length > blockSize)
                    {
                        length = (int)blockSize;
                    }
                        

                    // A new buffer of the request size is allocated on each pass and released at
                    // the end of that pass.
                    using var buffer = new SmartPtr(length);
                    ushort read;
                    result = Invoker.Ot2020DataPartitionRead.Invoke(handle, index, id, (ushort)i, offset, (ushort)buffer.Size, buffer.Ptr, out read);
                    Ot2020Exception.Check(result);
                    // Copies the reported count into value at the region start plus offset; a zero
                    // count copies nothing before the break below.
                    buffer.DumpTo(value, i * regionSize + offset, read);
                    // A zero-length answer ends this region early, as in SwapRead.
                    if (read == 0)
                    {
                        break;
                    }
                    offset += read;
                }
            }

            // Diagnosis mode is switched off only after all regions are read, and the data is
            // returned once this call is checked.
            result = Invoker.Ot2020SetDiagnosis.Invoke(handle, index, 0);
            Ot2020Exception.Check(result);
            return value;
        }

        /// <summary>
        /// Erases every region of partition id, then writes value from the partition start in
        /// chunks that stay inside one region and within the set payload limit, reporting bytes
        /// written through progress.
        /// </summary>
        public void WriteDataPartition(byte index, byte id, byte[] value, ProgressHandler progress = null)
        {
            ushort regionSize, regionCount, writeUnitSize;
            var result = Invoker.Ot2020GetDataPartitionInformation.Invoke(handle, index, id, out regionSize, out regionCount, out writeUnitSize);
            Ot2020Exception.Check(result);
            // A null value or one longer than regionSize * regionCount is rejected before anything
            // is erased; a shorter value leaves the rest of the erased partition unwritten.
            if (value == null || regionSize * regionCount < value.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Every region is erased, whatever the length of value.
            for (ushort i = 0; i < regionCount; i++)
            {
                result = Invoker.Ot2020DataPartitionErase.Invoke(handle, index, id, i);
                Ot2020Exception.Check(result);
            }

            // The set payload limit less 8 bytes is rounded down to whole write units: a 64-byte
            // limit with 16-byte units gives 48.
            var blockLength = (ushort)((pathInformation[index].MaxOutSetContentSize - 8) / writeUnitSize * writeUnitSize);

            var offset = 0;
            while (offset < value.Length)
            {
                // Splits the flat offset into region i and an offset inside it, aligns that offset
                // down to a write unit, then rebuilds the flat offset from the aligned value.
                var i = (ushort)(offset / regionSize);
                var localOffset = (ushort)(offset % regionSize);
                localOffset = (ushort)(localOffset / writeUnitSize * writeUnitSize);
                offset = i * regionSize + localOffset;
                // Each write stops at the region end, the data end or blockLength, whichever comes
                // first: with regionSize 100, 16-byte units, blockLength 48 and 150 bytes, writes
                // go to region 0 at 0, 48 and 96 (48, 48 and 4 bytes), then region 1 at 0 and 48
                // (48 and 2 bytes).
                var length = (ushort)Math.Min(regionSize - localOffset, value.Length - offset);
                if (length > blockLength)
                {
                    length = blockLength;
                }
                // Copies the length bytes at offset into a temporary unmanaged buffer used only by
                // this write.
                using var buffer = new SmartPtr(value, offset, length);

                result = Invoker.Ot2020DataPartitionWrite.Invoke(handle, index, id, i, localOffset, length, buffer.Ptr);
                Ot2020Exception.Check(result);
                offset += length;
                // progress gets the bytes written so far against value.Length after each chunk.
                progress?.Invoke((uint)offset, (uint)value.Length);
            }
        }

        /// <summary>
        ///     >获取片上资源操作时间
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="id">数据分区Id</param>
        /// <param name="total">预计时长</param>
        /// <param name="rest">剩余时长</param>
        public void GetDataPartitionDuration(byte index, byte id, out ushort total, out ushort rest)
        {
            var result = Invoker.Ot2020GetDataPartitionDuration.Invoke(handle, index, id, out total, out rest);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >获取片上资源ID系统为图像校准数据
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>片上资源ID</returns>
        public byte GetDataPartitionIdImageCalibrating(byte index)
        {
            byte dataPartitionId;
            var result = Invoker.Ot2020GetDataPartitionIdImageCalibrating.Invoke(handle, index, out dataPartitionId);
            Ot2020Exception.Check(result);
            return dataPartitionId;
        }

        /// <summary>
        ///     >获取片上资源ID系统为图像处理器参数
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>片上资源ID</returns>
        public byte GetDataPartitionIdImageProcessorParameter(byte index)
        {
            byte dataPartitionId;
            var result = Invoker.Ot2020GetDataPartitionIdImageProcessorParameter.Invoke(handle, index, out dataPartitionId);
            Ot2020Exception.Check(result);
            return dataPartitionId;
        }

        /// <summary>
        ///     >获取片上资源ID系统触摸区域动态分割数据
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>片上资源ID</returns>
        public byte GetDataPartitionIdTouchScreenLayout(byte index)
        {
            byte dataPartitionId;
            var result = Invoker.Ot2020GetDataPartitionIdTouchScreenLayout.Invoke(handle, index, out dataPartitionId);
            Ot2020Exception.Check(result);
            return dataPartitionId;
        }

        /// <summary>
        ///     >获取swap缓冲区容量
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>swap缓冲区容量</returns>
        public ushort GetSwapCapacity(byte index)
        {
            ushort size;
            var result = Invoker.Ot2020GetSwapCapacity.Invoke(handle, index, out size);
            Ot2020Exception.Check(result);
            return size;
        }

        /// <summary>
        ///     >读取swap区域
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="offset">>交换区偏移</param>
        /// <param name="length">>交换数据长度</param>
        /// <returns>交换区数据</returns>
        public byte[] SwapRead(byte index, ushort offset, ushort length, ProgressHandler progress = null)
        {
            // The result is allocated at full length up front, so a length of 0 returns an empty
            // array without any device call.
            var buffer = new byte[length];
            ushort get = 0;
            // The swap is read from position offset + get onward, asking each time for everything
            // still missing.
            while (get < length)
            {
                var remain = (ushort)(length - get);
                // Each pass allocates an unmanaged buffer just large enough for what is still
                // missing and releases it at the end of that pass.
                using var response = new SmartPtr(remain);
                var result = Invoker.Ot2020SwapRead.Invoke(handle, index, (ushort)(offset + get), remain, response.Ptr, out ushort responseLength);
                Ot2020Exception.Check(result);
                if (responseLength == 0)
                {
                    break;
                }
                response.DumpTo(buffer, get, responseLength);
                
                get += responseLength;
                progress?.Invoke(get, length);
            }
            return buffer;
        }

        /// <summary>
        ///     >获取图像处理参数尺寸
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>图像处理参数尺寸</returns>
        public ushort GetImageProcessorParameterSize(byte index)
        {
            ushort size;
            var result = Invoker.Ot2020GetImageProcessorParameterSize.Invoke(handle, index, out size);
            Ot2020Exception.Check(result);
            return size;
        }

        /// <summary>
        ///     >创建图像处理器参数
        /// </summary>
        /// <param name="index">>组件索引</param>
        public void CreateImageProcessorParameterToSwap(byte index)
        {
            var result = Invoker.Ot2020CreateImageProcessorParameterToSwap.Invoke(handle, index);
            Ot2020Exception.Check(result);
        }


        /// <summary>
        ///     >交换区保存到片上资源
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="id">目标数据分区Id</param>
        /// <param name="length">交换区的数据长度</param>
        public void SwapSave(byte index, byte id, ushort length)
        {
            var result = Invoker.Ot2020SwapSave.Invoke(handle, index, id, length);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >片上资源加载到交换区
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="id">源数据分区Id</param>
        /// <param name="length">加载到交换区的数据长度</param>
        public void SwapLoad(byte index, byte id, ushort length)
        {
            var result = Invoker.Ot2020SwapLoad.Invoke(handle, index, id, length);
            Ot2020Exception.Check(result);
        }
        #endregion


        #region Sequential Reporting

        /// <summary>
        ///     >获取轮询数据信息
        /// </summary>
        /// <remarks>
        /// 在收到原始数据会处理后形成报文（使用00，可返回当前部件数据类型）
        /// </remarks>
        /// <param name="index">>组件索引</param>
        public PollingDataInformation GetPollingDataInformation(byte index)
        {
            byte type;
            uint size;
            var result = Invoker.Ot2020GetPollingDataInformation.Invoke(handle, index, out type, out size);
            Ot2020Exception.Check(result);
            // The raw type byte is converted with the PollingDataType extension; size passes
            // through unchanged.
            return PollingDataInformation.Create(type.PollingDataType(), size);
        }

        /// <summary>
        ///     >获取轮询部件
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>轮询部件索引</returns>
        public byte[] GetPollingComponents(byte index)
        {
            // 255 bytes is the largest size the byte-sized length argument can state; only the
            // reported count of component indexes is returned.
            using var buffer = new SmartPtr(255);
            byte count;
            var result = Invoker.Ot2020GetPollingComponents.Invoke(handle, index, (byte)buffer.Size, buffer.Ptr, out count);
            Ot2020Exception.Check(result);
            return buffer.Dump(0, count);
        }

        /// <summary>
        /// Returns the tag byte reported for component index once its status has gone through
        /// Check.
        /// </summary>
        public byte GetDeviceTag(byte index)
        {
            byte tag;
            var result = Invoker.Ot2020GetDeviceTag.Invoke(handle, index, out tag);
            Ot2020Exception.Check(result);
            return tag;
        }

        /// <summary>
        ///     >设置轮询状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        public void SetPollingDataReport(byte index)
        {
           var result = Invoker.Ot2020SetPollingDataReport.Invoke(handle, index);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >取消轮询状态
        /// </summary>
        /// <param name="index">>组件索引</param>
        public void SetPollingDataNotReport(byte index)
        {
           var result = Invoker.Ot2020SetPollingDataNotReport.Invoke(handle, index);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >设置镜头工作模式
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">工作模式</param>
        public void SetCameraWorkingMode(byte index, byte value)
        {
            var result = Invoker.Ot2020SetCameraWorkingMode.Invoke(handle, index, value);
            Ot2020Exception.Check(result);
        }
        #endregion


        #region Device Lifetime Management

        /// <summary>
        ///     >设备重启
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <returns>reset合法值为0x42，结果为0x55则响应正常</returns>
        public byte SetDeviceReset(byte index)
        {
            // The raw reply byte is returned without going through Check, so the caller decides
            // what the reply means.
            return Invoker.Ot2020SetDeviceReset.Invoke(handle, index);
        }

        /// <summary>
        ///     >写入序列号
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="value">序列号</param>
        public void SetSerialNumber(byte index, byte[] value)
        {
            // The whole array is copied to unmanaged memory for the call and its length is sent as
            // a byte; a null value throws NullReferenceException when its length is read.
            using var sn = new SmartPtr(value, 0, value.Length);
            var result = Invoker.Ot2020SetSerialNumber.Invoke(handle, index, sn.Ptr, (byte)value.Length);
            Ot2020Exception.Check(result);
        }

        /// <summary>
        ///     >读取序列号
        /// </summary>
        /// <param name="index">>组件索引</param>
        /// <param name="length">序列号期望长度</param>
        /// <returns>序列号</returns>
        public byte[] GetSerialNumber(byte index, byte length)
        {
            // The buffer is sized by the requested length; the call then overwrites length with
            // its own count, and only that many bytes are returned.
            using var serialNumber = new SmartPtr(length);
            var result = Invoker.Ot2020GetSerialNumber.Invoke(handle, index, serialNumber.Ptr, out length);
            Ot2020Exception.Check(result);
            return serialNumber.Dump(0, length);
        }

        /// <summary>
        ///     >获取轮询部件状态
        /// </summary>
        /// <remarks>
        ///     轮询部件状态：（各bit）
        ///     0 位置 轮询状态 0 关闭 1 开启
        ///     1 位置 工作状态 0 挂起 1 工作
        ///     2 位置 传输工作 0 暂停 1 工作
        ///     3 位置 报文负载 0 文本 1 2进制
        ///     4～7 位置 轮询报文大小 0 原始帧 1 全帧 2 半帧 3 64字节 其它保留
        /// </remarks>
        /// <param name="index">>轮询部件索引</param>
        /// <returns>轮询部件状态</returns>
        public byte GetPollingComponentsStatus(byte index)
        {
            // The byte is returned undecoded; for example 0x13 has bits 0, 1 and 4 set, so by the
            // layout above bits 4 to 7 read as 1.
            byte status;
            var result = Invoker.Ot2020GetPollingComponentsStatus.Invoke(handle, index, out status);
            Ot2020Exception.Check(result);
            return status;
        }
        /// <summary>
        ///     >设置轮询部件状态
        /// </summary>
        /// <param name="index">>轮询部件索引</param>
        /// <param name="value">>轮询部件状态</param>
        public void SetPollingComponentsStatus(byte index, byte value)
        {
            var result = Invoker.Ot2020SetPollingComponentsStatus.Invoke(handle, index, value);
            Ot2020Exception.Check(result);
        }
        #endregion

        /// <summary>
        ///     >建立中断处理接收方数据
        /// </summary>
        /// <param name="onReceive">处理后图像的接收回调函数</param>
        /// <param name="onReceiveRawData">原始数据的接收回调函数</param>
        /// <returns>Interrupt对象（析构时取消中断）</returns>
        public Interrupt CreateReceiving(ReceiveProcessedImage onReceive, ReceiveRawData onReceiveRawData)
        {
            // The Interrupt copies the device handle and holds no reference to this manager; the
            // caller keeps it and disposes it to delete the receiving registration.
            return new Interrupt(handle, onReceive, onReceiveRawData);
        }

        #region IDisposable 支持

        /// <summary>
        /// Closes the handle at most once: disposedValue is set only after the close call returns,
        /// so an exception there is swallowed and a later Dispose or the finalizer tries again;
        /// disposing does not change what is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    Invoker.Ot2020CloseDevice.Invoke(handle);
                    disposedValue = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~DeviceManager()
        {
            // 不要更改此代码。请将清理代码置于上述 Dispose (bool disposing) 中。
            Dispose(false);
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 不要更改此代码。请将清理代码置于上述 Dispose (bool disposing) 中。
            Dispose(true);
            // 取消在Finalizer函数中调用Dispose
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set after the first close call that returns normally, so Dispose(bool) skips the close
        /// after that.
        /// </summary>
        private bool disposedValue = false; // 要检测冗余调用。

        #endregion

        /// <summary>
        /// Registers two receive callbacks on a device handle: incoming data reaches the private
        /// onReceive overloads, which copy it into managed arrays and hand it to the user
        /// delegates, and Dispose deletes the registration.
        /// </summary>
        public class Interrupt : IDisposable
        {
            /// <summary>
            /// The delegates passed to the unmanaged side are kept in fields so the garbage
            /// collector cannot reclaim them while this object lives, as a delegate passed as a
            /// function pointer requires.
            /// </summary>
            private readonly Invoker.ReceivingProcessedImageCallback innerProcessedImageCallback;
            private readonly Invoker.ReceivingPollingDataCallback innerRawDataCallback;
            private readonly ReceiveProcessedImage processedImageCallback;
            private readonly ReceiveRawData rawDataCallback;
            /// <summary>
            /// Dispose deletes the registration only when this is not IntPtr.Zero.
            /// </summary>
            private readonly IntPtr handle = IntPtr.Zero;
            internal Interrupt(IntPtr device, ReceiveProcessedImage processedImageCallback, ReceiveRawData rawDataCallback)
            {
                // Both fields take the name onReceive, and overload resolution picks the overload
                // whose signature matches each delegate type: the first for processed images, the
                // second for raw data.
                innerProcessedImageCallback = onReceive;
                innerRawDataCallback = onReceive;
                this.processedImageCallback = processedImageCallback;
                this.rawDataCallback = rawDataCallback;
                // Registration comes after the user delegates are stored, so a callback that
                // arrives right away already finds them.
                var result = Invoker.Ot2020CreateReceiving.Invoke(device, innerProcessedImageCallback, innerRawDataCallback, IntPtr.Zero, out handle);
                Ot2020Exception.Check(result);
            }
            private void onReceive(IntPtr destination, byte componentIndex, byte frameIndex, IntPtr buffer, byte bufferLength)
            {
                // Copies bufferLength bytes out of unmanaged memory before calling the user
                // delegate, so the delegate gets an array it can keep; with no
                // processedImageCallback the data is dropped.
                var managedArray = new byte[bufferLength];
                Marshal.Copy(buffer, managedArray, 0, bufferLength);
                processedImageCallback?.Invoke(componentIndex, frameIndex, managedArray);
            }
            private void onReceive(IntPtr destination, IntPtr buffer, uint bufferLength)
            {
                // Same copy for raw data; the uint length is cast to int for Marshal.Copy.
                var managedArray = new byte[bufferLength];
                Marshal.Copy(buffer, managedArray, 0, (int)bufferLength);
                rawDataCallback?.Invoke(managedArray);
            }

            #region IDisposable Support
            private bool disposedValue = false;

            /// <summary>
            /// Deletes the registration once; disposedValue is set even without a handle, so
            /// repeated calls do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (handle != IntPtr.Zero)
                    {
                        Invoker.Ot2020DeleteReceiving.Invoke(handle);
                    }

                    disposedValue = true;
                }
            }

            ~Interrupt()
            {
                // 不要更改此代码。请将清理代码置于上述 Dispose (bool disposing) 中。
                Dispose(false);
            }

            // 添加此代码以正确实现可处置模式。
            public void Dispose()
            {
                // 不要更改此代码。请将清理代码置于上述 Dispose (bool disposing) 中。
                Dispose(true);
                // 取消在Finalizer函数中调用Dispose
                GC.SuppressFinalize(this);
            }
            #endregion
        }

        /// <summary>
        /// Reports the progress of a chunked transfer as bytes done so far and total bytes
        /// expected.
        /// </summary>
        public delegate void ProgressHandler(uint value, uint total);

        /// <summary>
        /// Receives one processed image reply with its component and frame index; buffer is a
        /// managed copy.
        /// </summary>
        public delegate void ReceiveProcessedImage(byte componentIndex, byte frameIndex, byte[] buffer);

        /// <summary>
        /// Receives one block of raw data as a managed copy.
        /// </summary>
        public delegate void ReceiveRawData(byte[] buffer);
    }
}
