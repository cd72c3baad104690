/*
 * Drives one HID device through a feature-report command protocol and an asynchronous input-report
 * stream. FindHidDevices finds devices by usage and VID/PID through Raw Input, and
 * CreateByPathname opens one. Each command builds a 64-byte report in GetCommand; CommandExecute
 * sends it with SetFeature and polls GetFeature for the reply. Success is read from reply byte 3:
 * Token_Data for reads, with the payload from byte 8, and Token_Ack for writes. From construction
 * on, a chain of asynchronous reads reassembles multi-block input reports and raises
 * InputReportReceived when a message is complete. ReadDataPartition and WriteDataPartition combine
 * diagnosis mode, partition geometry and path limits to move a whole partition in word-aligned
 * chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Runtime.InteropServices;


namespace AIBarDeviceManager
{
    public sealed class HidDevice : IDisposable
    {
        /// <summary>
        /// Win32 error numbers that GetFeature and SetFeature turn into exceptions; any other
        /// failure is returned as false.
        /// </summary>
        private const int ERROR_NO_SUCH_DEVICE = 433;
        private const int ERROR_DEVICE_NOT_CONNECTED = 1167;

        /// <summary>
        /// Holds the path, attributes, preparsed data, caps and open handle; this instance frees
        /// the preparsed data and closes the handle in Dispose.
        /// </summary>
        private HidDeviceInfo _DeviceInfo;
        /// <summary>
        /// Asynchronous stream over the same handle. The SafeFileHandle is created with ownsHandle
        /// false, so disposing the stream leaves the handle open; Dispose closes it separately.
        /// </summary>
        private FileStream _DeviceStream;
        /// <summary>
        /// Sized to one input report and reused by every read, so each block must be processed
        /// before the next read is queued.
        /// </summary>
        private  byte[] _InputBuffer;
        /// <summary>
        /// Reassembly buffer for multi-block input messages; a block whose offset plus size would
        /// pass its end is dropped.
        /// </summary>
        private byte[] _InputReportBuffer = new byte[41216];

        private bool disposedValue = false;
        /// <summary>
        /// First byte of every feature report this class sends or requests.
        /// </summary>
        private readonly byte reportID = 0x18;
        private readonly byte GetFeaturePrefix_Valid = 0x33;
        private readonly byte SetFeaturePrefix_Valid = 0xCC;
        /// <summary>
        /// Number of GetFeature polls CommandExecute makes after sending one command.
        /// </summary>
        private readonly UInt16 retryCount = 500;

        public event EventHandler<InputReportEventArgs> InputReportReceived;
        public bool IsDisposed { get { return disposedValue; } }
        public int InputReportLength { get { return _DeviceInfo.HidCaps.InputReportByteLength; } }
        public int OutputReportLength { get { return _DeviceInfo.HidCaps.OutputReportByteLength; } }
        public int FeatureReportLength { get { return _DeviceInfo.HidCaps.FeatureReportByteLength; } }
        /// <summary>
        /// Bytes assembled so far in _InputReportBuffer, which is also the offset the next block
        /// must carry; zero means no message is in progress.
        /// </summary>
        int bufferOffset = 0;

        /// <summary>
        /// Only CreateByPathname calls this, with a handle already opened. The read loop starts
        /// here, so blocks that complete a message before any handler is attached are dropped.
        /// </summary>
        private HidDevice(HidDeviceInfo hidDeviceInfo)
        {
            _DeviceInfo = hidDeviceInfo;
            _InputBuffer = new byte[InputReportLength];
            // Buffer size equals one input report, and true requests asynchronous I/O so BeginRead
            // does not block a thread.
            _DeviceStream = new FileStream(new SafeFileHandle(_DeviceInfo.DeviceHandle, false), FileAccess.ReadWrite, InputReportLength, true);
            BeginAsyncRead();
        }

        /// <summary>
        /// 获取特性报告值
        /// </summary>
        /// <param name="dataBuff">接受特性报告数据的字节数组</param>
        /// <param name="length">要接收的特性报告数据的长度</param>
        /// <returns>true成功 false失败</returns>
        public bool GetFeature(byte[] dataBuff, int length)
        {
            if (!IsDisposed)
            {
                // The caller must put the report id in dataBuff[0]; CommandExecute does this
                // before every poll.
                bool result = WindowsAPI.HidD_GetFeature(_DeviceInfo.DeviceHandle, dataBuff, length);
                if (!result)
                {
                    // Only a missing or disconnected device becomes an exception; any other
                    // failure returns false so CommandExecute can poll again.
                    if (WindowsAPI.GetLastError() == ERROR_NO_SUCH_DEVICE || WindowsAPI.GetLastError() == ERROR_DEVICE_NOT_CONNECTED)
                    {
                        throw new System.Exception("HidDevice:设备未连接");
                    }
                }
                return result;
            }
            else
            {
                // Once disposed, every feature call throws instead of using the closed handle.
                throw new System.Exception("HidDevice:设备未连接");
            }
        }

        /// <summary>
        /// 设置特性报告值
        /// </summary>
        /// <param name="dataBuff">要发送的特性报告的字节数组</param>
        /// <param name="length">要发送的特性报告的长度</param>
        /// <returns>true成功 false失败</returns>
        public bool SetFeature(byte[] dataBuff, int length)
        {
            if (!IsDisposed)
            {
                bool result = WindowsAPI.HidD_SetFeature(_DeviceInfo.DeviceHandle, dataBuff, length);
                if (!result)
                {
                    if (WindowsAPI.GetLastError() == ERROR_NO_SUCH_DEVICE || WindowsAPI.GetLastError() == ERROR_DEVICE_NOT_CONNECTED)
                    {
                        throw new System.Exception("HidDevice:设备未连接");
                    }
                }
                return result;
            }
            else
            {
                throw new System.Exception("HidDevice:设备未连接");
            }
        }

        /// <summary>
        /// Reads exactly one input report into _InputBuffer; ReadCompleted handles it and queues
        /// the next read.
        /// </summary>
        private void BeginAsyncRead()
        {
            _DeviceStream.BeginRead(_InputBuffer, 0, InputReportLength, new AsyncCallback(ReadCompleted), null);
        }

        /// <summary>
        /// Each completed read immediately queues the next one. An IOException or cancellation ends
        /// the loop for good, with no error raised, and disposes the stream; closing the handle
        /// ends it so.
        /// </summary>
        private void ReadCompleted(IAsyncResult ar)
        {
            try
            {
                _DeviceStream.EndRead(ar);
                // The block is processed before the next read is queued, because both share
                // _InputBuffer.
                OnInputReportBlockReceived(_InputBuffer);
                BeginAsyncRead();
            }
            catch (System.IO.IOException)
            {
                _DeviceStream.Dispose();
            }
            catch (OperationCanceledException)
            {
                _DeviceStream.Dispose();
            }
        }

        /// <summary>
        /// Header layout: byte 1 is the last-block flag, bytes 2 to 5 are the little-endian offset,
        /// bytes 6 and 7 the block size, and data starts at byte 8. With 64-byte reports, a
        /// 100-byte message might come as offset 0 size 56, then offset 56 size 44 with flag 0x01.
        /// That leaves bufferOffset at 100 and raises one event with 100 bytes.
        /// </summary>
        private void OnInputReportBlockReceived(byte[] data)
        {
            UInt32 offset = (UInt32)(data[2] | (data[3] << 8) | (data[4] << 16) | (data[5] << 24));
            UInt16 blockSize = (UInt16)(data[6] | (data[7] << 8));

            // Rejects a block that claims more data than the report holds or that would overrun
            // the buffer. The long cast stops offset plus size from wrapping, and the reset
            // discards any partial message.
            if (blockSize > data.Length - 8 || (long)offset + blockSize > _InputReportBuffer.Length)
            {
                bufferOffset = 0;
                return;
            }

            // Offset 0 always starts a new message, throwing away whatever was assembled before.
            if (offset == 0)
            {
                bufferOffset = 0;
                _InputReportBuffer.Initialize();
                System.Array.Copy(data, 8, _InputReportBuffer, bufferOffset, blockSize);
                bufferOffset += blockSize;
            }
            else
            {
                // A gap or out-of-order block discards the message. Later blocks of that message
                // then fail this same test, so nothing more is kept until a new offset-0 block
                // arrives.
                if (offset != bufferOffset)
                {
                    bufferOffset = 0;
                    return;
                }
                System.Array.Copy(data, 8, _InputReportBuffer, bufferOffset, blockSize);
                bufferOffset += blockSize;
            }

            // Flag 0x01 marks the final block; a one-block message has offset 0 and the flag set
            // together.
            if (data[1] == 0x01)
            {
                // Handlers receive only the assembled length, not the whole 41216-byte buffer.
                byte[] result = new byte[bufferOffset];
                System.Array.Copy(_InputReportBuffer, 0, result, 0, bufferOffset);
                InputReportEventArgs rptArg = new InputReportEventArgs(result);
                if (InputReportReceived != null)
                {
                    InputReportReceived(this, rptArg);
                }
            }
        }

        /// <summary>
        /// 用标准Raw Inpute API查找计算机上所有HDI设备
        /// </summary>
        /// <param name="usagePage">Usage Page</param>
        /// <param name="usage">Usage</param>
        /// <param name="vendorId">VID</param>
        /// <param name="productId">PID</param>
        /// <returns>找到设备的列表</returns>
        public static List<string> FindHidDevices(int usagePage, int usage, int vendorId, int productId)
        {
            List<string> pathNameList = new List<string>();

            uint devicesNumber = 0;
            IntPtr pRawInputDeviceList = IntPtr.Zero;
            uint RawInputDeviceListSize = (uint)Marshal.SizeOf(typeof(RawInput.RAWINPUTDEVICELIST));
            RawInput.GetRawInputDeviceList(IntPtr.Zero, ref devicesNumber, RawInputDeviceListSize);
            pRawInputDeviceList = Marshal.AllocHGlobal((int)(RawInputDeviceListSize * devicesNumber));
            var result = RawInput.GetRawInputDeviceList(pRawInputDeviceList, ref devicesNumber, RawInputDeviceListSize);

            // A negative result means the listing failed, so no devices are examined; the
            // unmanaged block is freed either way.
            if (result >= 0)
            {
                unsafe
                {
                    RawInput.RAWINPUTDEVICELIST* pRawInputDeviceListPointer = (RawInput.RAWINPUTDEVICELIST*)pRawInputDeviceList.ToPointer();
                    for (int i = 0; i < devicesNumber; ++i)
                    {
                        RawInput.RAWINPUTDEVICELIST rid = pRawInputDeviceListPointer[i];


                        // Only HID-class entries have the hid part of RID_DEVICE_INFO that is
                        // tested below.
                        if (rid.dwType == RawInput.CONST_DEFINE.RIM_TYPEHID)
                        {
                            RawInput.RID_DEVICE_INFO deviceInfo = new RawInput.RID_DEVICE_INFO();
                            uint dwSize = (uint)Marshal.SizeOf(typeof(RawInput.RID_DEVICE_INFO));


                            if (RawInput.GetRawInputDeviceInfo(rid.hDevice, RawInput.CONST_DEFINE.RIDI_DEVICEINFO, ref deviceInfo, ref dwSize) >= 0)
                            {
                                // All four values must match exactly; a device with the right
                                // VID/PID but another usage is skipped.
                                if (usagePage == deviceInfo.hid.usUsagePage && usage == deviceInfo.hid.usUsage &&
                                    vendorId == deviceInfo.hid.dwVendorId && productId == deviceInfo.hid.dwProductId)
                                {
                                    StringBuilder tempStringBuilder = new StringBuilder(1024);
                                    // For RIDI_DEVICENAME the size is given in characters, so it
                                    // is set to the builder's 1024-character capacity.
                                    dwSize = (uint)tempStringBuilder.Capacity;

                                    if (RawInput.GetRawInputDeviceInfo(rid.hDevice, RawInput.CONST_DEFINE.RIDI_DEVICENAME, tempStringBuilder, ref dwSize) >= 0)
                                    {
                                        pathNameList.Add(tempStringBuilder.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Marshal.FreeHGlobal(pRawInputDeviceList);

            return pathNameList;
        }


        /// <summary>
        /// Opens a temporary handle only to read attributes, preparsed data and caps, then closes
        /// it. The preparsed data stays allocated and becomes the caller's to free. A zero handle
        /// from CreateDeviceFile counts as failure.
        /// </summary>
        internal static bool GetDeviceInfo(string pathName, ref HidDeviceInfo deviceInfo)
        {
            IntPtr deviceHandle = WindowsAPI.CreateDeviceFile(pathName, false, false);
            if (deviceHandle == IntPtr.Zero)
            {
                return false;
            }
            deviceInfo.DevicePath = pathName;

            WindowsAPI.HidD_GetAttributes(deviceHandle, out deviceInfo.Attributes);
            // Without preparsed data the caps cannot be read, so the temporary handle is closed
            // and nothing is returned.
            if (!WindowsAPI.HidD_GetPreparsedData(deviceHandle, out deviceInfo.PreparseData))
            {
                WindowsAPI.CloseHandle(deviceHandle);
                return false;
            }
            WindowsAPI.HidP_GetCaps(deviceInfo.PreparseData, out deviceInfo.HidCaps);
            WindowsAPI.CloseHandle(deviceHandle);

            return true;
        }
        /// <summary>
        /// 创建HID设备
        /// </summary>
        /// <param name="pathName">设备路径</param>
        /// <param name="isExclusive">是否独占</param>
        /// <returns>应用程序控制这个设备的</returns>
        public static HidDevice CreateByPathname(string pathName, bool isExclusive)
        {
            // Null is returned when the device cannot be queried or opened, so callers must check
            // before use.
            HidDeviceInfo hidDeviceInfo = new HidDeviceInfo();
            if (!GetDeviceInfo(pathName, ref hidDeviceInfo))
            {
                return null;
            }
            // This second open, with the caller's exclusivity choice, gives the handle the
            // instance keeps for its lifetime.
            IntPtr deviceHandle = WindowsAPI.CreateDeviceFile(pathName, isExclusive, true);
            if (deviceHandle == IntPtr.Zero)
            {
                // The preparsed data from GetDeviceInfo is freed here, because no instance will
                // exist to free it in Dispose.
                WindowsAPI.HidD_FreePreparsedData(hidDeviceInfo.PreparseData);
                return null;
            }
            hidDeviceInfo.DeviceHandle = deviceHandle;
            return new HidDevice(hidDeviceInfo);
        }

        
        /// <summary>
        /// Runs its body at most once, guarded by disposedValue, whether called from Dispose or the
        /// finalizer. Closing the handle makes the pending read fail, which ends the read loop.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                WindowsAPI.HidD_FreePreparsedData(_DeviceInfo.PreparseData);
                WindowsAPI.CloseHandle(_DeviceInfo.DeviceHandle);

                disposedValue = true;
            }
        }

        ~HidDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Report layout: [0] report id, [1] 0xCC, [2] checksum, [3] device index, [4] token, [5]
        /// command, [6..9] little-endian payload length, and the payload from [10]. The checksum is
        /// the XOR of bytes 3 to 9 and every payload byte. For SetExposure on device 0 with value
        /// 16: bytes 3 to 9 are 00 02 0B 02 00 00 00, which XOR to 0x0B; then 0x0B ^ 0x10 ^ 0x00 =
        /// 0x1B.
        /// </summary>
        private byte[] GetCommand(byte deviceID, byte tokenID, byte commandID, byte[] data)
        {
            byte[] result = new byte[64];
            int dataLen;
            if (data == null)
            {
                dataLen = 0;
            }
            else if (data.Length > 54)
            {
                // Only 54 payload bytes fit after the 10-byte header. Longer data is cut to 54,
                // and the length field then reports 54.
                dataLen = 54;
            }
            else
            {
                dataLen = data.Length;
            }
            result[0] = reportID;
            result[1] = SetFeaturePrefix_Valid;
            result[2] = 0x00;
            result[3] = deviceID;
            result[4] = tokenID;
            result[5] = commandID;
            result[6] = (byte)(dataLen & 0xFF);
            result[7] = (byte)((dataLen >> 8) & 0xFF);
            result[8] = (byte)((dataLen >> 16) & 0xFF);
            result[9] = (byte)((dataLen >> 24) & 0xFF);

            for (int index = 3; index < 10; index++)
            {
                result[2] ^= result[index];
            }
            for (int index = 0; index < dataLen; index++)
            {
                result[10 + index] = data[index];
                result[2] ^= data[index];
            }
            return result;
        }

        /// <summary>
        /// Sends the command, then polls until one GetFeature succeeds or retryCount polls have
        /// run. Reply layout, as read by the callers: [3] token, [4..7] little-endian length, data
        /// from [8]. The SetFeature result is not checked, and the buffer is returned even if no
        /// poll succeeded. Callers therefore judge success only by the token in byte 3, and a
        /// device error still throws from SetFeature or GetFeature.
        /// </summary>
        private byte[] CommandExecute(byte[] command)
        {
            byte[] dataBuffer = new byte[64];
            SetFeature(command, command.Length);
            for (int i = 0; i < retryCount; i++)
            {
                dataBuffer.Initialize();
                // Each poll must name the report id in byte 0 for HidD_GetFeature.
                dataBuffer[0] = reportID;
                if (GetFeature(dataBuffer, dataBuffer.Length))
                {
                    break;
                }
            }
            return dataBuffer;
        }

        /// <summary>
        /// 获取图像传感器数据存储分区类型
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDataPartitionIdImageCalibrating(byte index, out byte id)
        {
            // A Token_Data reply carries the partition id as its first payload byte; any other
            // token gives id 0 and false. The other partition-id getters below follow the same
            // pattern.
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDataPartitionIdImageCalibrating, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                id = commandResult[8];
                return true;
            }
            else
            {
                id = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取固件算法数据存储分区类型
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDataPartitionIdImageProcessorParameter(byte index, out byte id)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDataPartitionIdImageProcessorParameter, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                id = commandResult[8];
                return true;
            }
            else
            {
                id = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取声波接收控制数据存储分区类型
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDataPartitionIdSoundWaveProcessorParameter(byte index, out byte id)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDataPartitionIdSoundWaveProcessorParameter, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                id = commandResult[8];
                return true;
            }
            else
            {
                id = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取触摸屏布局数据存储分区类型
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDataPartitionIdTouchScreenLayout(byte index, out byte id)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDataPartitionIdTouchScreenLayout, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                id = commandResult[8];
                return true;
            }
            else
            {
                id = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取消息标志
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="tag">消息标志</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDeviceTag(byte index, out byte tag)
        {
            // Same single-byte read as the partition-id getters: the tag is reply byte 8.
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDeviceTag, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                tag = commandResult[8];
                return true;
            }
            else
            {
                tag = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取校正状态
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="isDiagnosis">false关闭校正 true开启校正</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDiagnosis(byte index, out bool isDiagnosis)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDiagnosis, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Any nonzero byte counts as enabled, not only 0x01.
                if (commandResult[8] == 0x00)
                {
                    isDiagnosis = false;
                }
                else
                {
                    isDiagnosis = true;
                }
                return true;
            }
            else
            {
                isDiagnosis = false;
                return false;
            }
        }
        /// <summary>
        /// 获取曝光时间
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="exposure">曝光时间</param>
        /// <returns>成功true 失败false</returns>
        public bool GetExposure(byte index, out UInt16 exposure)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetExposure, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Little-endian 16-bit value: bytes 0x2C, 0x01 give 300.
                exposure = (UInt16)(commandResult[8] | (commandResult[9] << 8));
                return true;
            }
            else
            {
                exposure = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取固件版本号
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="firmwareVersion">固件版本号</param>
        /// <returns>成功true 失败false</returns>
        public bool GetFirmwareVersion(byte index, out FirmwareVersion firmwareVersion)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetFirmwareVersion, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Byte 8 is the type character, 9 and 10 are major and minor, 11 and 12 the build,
                // and 13 and 14 the revision, both little-endian. For example, 0x56 01 02 10 00 05
                // 00 gives type 'V', 1.2, build 16, revision 5.
                firmwareVersion = FirmwareVersion.Create((char)(commandResult[8]), commandResult[9],
                    commandResult[10], (UInt16)(commandResult[11] | (commandResult[12] << 8)), (UInt16)(commandResult[13] | (commandResult[14] << 8)));
                return true;
            }
            else
            {
                firmwareVersion = null;
                return false;
            }
        }
        /// <summary>
        /// 获取图像处理器参数大小
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="size">参数大小</param>
        /// <returns>成功true 失败false</returns>
        public bool GetImageProcessorParameterSize(byte index, out UInt16 size)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetImageProcessorParameterSize, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Little-endian 16-bit size from reply bytes 8 and 9.
                size = (UInt16)(commandResult[8] | (commandResult[9] << 8));
                return true;
            }
            else
            {
                size = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取光源状态
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="isEnabled">false关闭光源 true开启电源</param>
        /// <returns></returns>
        public bool GetLightSourceEnabled(byte index, out bool isEnabled)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetLightSourceEnabled, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // As in GetDiagnosis, any nonzero byte reads as enabled.
                if (commandResult[8] == 0x00)
                {
                    isEnabled = false;
                }
                else
                {
                    isEnabled = true;
                }
                return true;
            }
            else
            {
                isEnabled = false;
                return false;
            }
        }
        /// <summary>
        /// 获取组件ID
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="data">ID</param>
        /// <returns>返回成功true 失败false</returns>
        public bool GetPollingComponents(byte index, out byte[] data)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetPollingComponents, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                List<byte> list = new List<byte>();
                // The component count comes from the reply length field. It must fit in the 56
                // bytes after the 8-byte reply header, so a bad count fails instead of reading
                // past the array.
                int num = (int)(commandResult[4]| (commandResult[5] << 8)| (commandResult[6] << 16) | (commandResult[7] << 24));
                if (num < 0 || num > commandResult.Length - 8)
                {
                    data = null;
                    return false;
                }
                for (int i = 0; i < num; i++)
                {
                    list.Add(commandResult[8 + i]);
                }
                data = list.ToArray();
                return true;
            }
            else
            {
                data = null;
                return false;
            }
        }

        public bool GetPollingComponentsStatus(byte index, out byte status)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetPollingComponentsStatus, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // The status is one byte, the counterpart of the mask SetPollingComponentsStatus
                // sends.
                status = commandResult[8];
                return true;
            }
            else
            {
                status = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取PollingData长度和掩码
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="pollingDataInformation">存储轮询数据长度和掩码的实例</param>
        /// <returns>成功true 失败false</returns>
        public bool GetPollingDataInformation(byte index, out PollingDataInformation pollingDataInformation)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetPollingDataInformation, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Bytes 8 and 9 are the little-endian data type, and bytes 10 to 13 are the 32-bit
                // little-endian mask.
                pollingDataInformation = PollingDataInformation.Create((PollingDataType)(commandResult[8] | (commandResult[9] << 8)),
                                                                       (UInt32)(commandResult[10] | (commandResult[11] << 8) | (commandResult[12] << 16) | (commandResult[13] << 24)));
                return true;
            }
            else
            {
                pollingDataInformation = null;
                return false;
            }
        }
        public bool GetSerialNumber(byte index, byte length, out byte[] sn)
        {
            // The requested length is sent as the only payload byte.
            byte[] payload = new byte[1];
            payload[0] = length;
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetChipSerialNumber, payload);
            byte[] commandResult = CommandExecute(command);
            // The 64-byte reply caps length at 56. A request of 12 copies bytes 8 to 19, and a
            // request of 57 or more fails.
            if (commandResult[3] == TokenID.Token_Data && commandResult.Length >= 8 + length)
            {
                sn = new byte[length];
                Array.Copy(commandResult, 8, sn, 0, length);
                return true;
            }
            else
            {
                sn = null;
                return false;
            }
        }
        /// <summary>
        /// 获取设备正在接收或曾经接收的声波信息
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="soundWaveInformation">正在接收或曾经接收的声波信息的实例</param>
        /// <returns>成功true 失败false</returns>
        public bool GetSoundWaveInformation(byte index, out SoundWaveInformation soundWaveInformation)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetSoundWaveInformation, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // Byte 8 is a single value, 9 and 10 a 16-bit value, 11 to 14 and 15 to 18 two
                // 32-bit values, and byte 19 the byte order, all little-endian.
                soundWaveInformation = SoundWaveInformation.Create(commandResult[8], (ushort)(commandResult[9] | (commandResult[10] << 8)), 
                                                                   (uint)(commandResult[11] | (commandResult[12] << 8) | (commandResult[13] << 16)| (commandResult[14] << 24)),
                                                                   (uint)(commandResult[15] | (commandResult[16] << 8) | (commandResult[17] << 16) | (commandResult[18] << 24)),
                                                                   (ByteOrder)(commandResult[19]));
                return true;
            }
            else
            {
                soundWaveInformation = null;
                return false;
            }
        }
        /// <summary>
        /// 获取垂直方向上的每个像素行的偏移量
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="verticalOffset">偏移量</param>
        /// <returns></returns>
        public bool GetVerticalOffset(byte index, out sbyte verticalOffset)
        {
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetVerticalOffset, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // The byte is read as two's complement, so 0xFF gives -1 and 0x80 gives -128.
                verticalOffset = (sbyte)commandResult[8];
                return true;
            }
            else
            {
                verticalOffset = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取数据分区中的信息
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="sectorSize">扇区大小</param>
        /// <param name="sectorCount">扇区数量</param>
        /// <param name="wordSize">字大小</param>
        /// <returns>成功true 失败false</returns>
        public bool GetDataPartitionInformation(byte index, byte id, out UInt16 sectorSize, out UInt16 sectorCount, out UInt16 wordSize)
        {
            byte[] payload = new byte[1];
            payload[0] = id;
            // The partition id is the only payload byte; the three reply values are little-endian
            // 16-bit fields at bytes 8, 10 and 12.
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.GetDataPartitionInformation, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                sectorSize = (UInt16)(commandResult[8] | (commandResult[9] << 8));
                sectorCount = (UInt16)(commandResult[10] | (commandResult[11] << 8));
                wordSize = (UInt16)(commandResult[12] | (commandResult[13] << 8));
                return true;
            }
            else
            {
                sectorSize = 0;
                sectorCount = 0;
                wordSize = 0;
                return false;
            }
        }
        /// <summary>
        /// 获取数据缓存区域中的信息
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="pathInformation"></param>
        /// <returns>成功true 失败false</returns>
        public bool GetPathInformation(byte index, out PathInformation pathInformation)
        {
            // Unlike the other commands, the component index goes in the payload while the device
            // field in byte 3 is 0.
            byte[] payload = new byte[1];
            payload[0] = index;
            byte[] command = GetCommand(0, TokenID.Token_Get, CommandID.GetPathInformation, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // The 32-bit fields that start at bytes 10, 14, 18 and 22 are cast to UInt16, so
                // only their low two bytes are kept.
                pathInformation = PathInformation.Create((UInt16)(commandResult[8] | (commandResult[9] << 8)),
                                                          (UInt16)(commandResult[10] | (commandResult[11] << 8) | (commandResult[12] << 16) | (commandResult[13] << 24)),
                                                          (UInt16)(commandResult[14] | (commandResult[15] << 8) | (commandResult[16] << 16) | (commandResult[17] << 24)),
                                                          (UInt16)(commandResult[18] | (commandResult[19] << 8) | (commandResult[20] << 16) | (commandResult[21] << 24)),
                                                          (UInt16)(commandResult[22] | (commandResult[23] << 8) | (commandResult[24] << 16) | (commandResult[24] << 24)));
                return true;
            }
            else
            {
                pathInformation = null;
                return false;
            }
        }
        /// <summary>
        /// 读取存储块
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="sectorIndex">扇区索引</param>
        /// <param name="offset">偏移量</param>
        /// <param name="length">读取长度</param>
        /// <param name="data">存放读取的数据</param>
        /// <param name="actualLength">实际读取的数据</param>
        /// <returns>成功true 失败false</returns>
        public bool ReadDataBlock(byte index, byte id, UInt16 sectorIndex, UInt16 offset, UInt16 length, out byte[] data, out UInt16 actualLength)
        {
            // Payload: partition id, then sector index, offset and requested length, each as
            // little-endian 16 bits, which makes 7 bytes.
            byte[] payload = new byte[7];
            payload[0] = id;
            payload[1] = (byte)((sectorIndex) & 0xFF);
            payload[2] = (byte)((sectorIndex >> 8) & 0xFF);
            payload[3] = (byte)((offset) & 0xFF);
            payload[4] = (byte)((offset >> 8) & 0xFF);
            payload[5] = (byte)((length) & 0xFF);
            payload[6] = (byte)((length >> 8) & 0xFF);
            byte[] command = GetCommand(index, TokenID.Token_Get, CommandID.DataPartitionRead, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Data)
            {
                // The device reports how many bytes it returned, which can be fewer than
                // requested. More than the 56 bytes after the reply header is treated as failure.
                actualLength = (UInt16)(commandResult[4] | (commandResult[5] << 8) | (commandResult[6] << 16) | (commandResult[7] << 24));
                if (actualLength > commandResult.Length - 8)
                {
                    data = null;
                    actualLength = 0;
                    return false;
                }
                data = new byte[actualLength];
                System.Array.Copy(commandResult, 8, data, 0, actualLength);
                return true;
            }
            else
            {
                data = null;
                actualLength = 0;
                return false;
            }
        }
        /// <summary>
        /// 读取数据存储分区
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="data">存放读取的数据</param>
        /// <returns>成功true 失败false</returns>
        public bool ReadDataPartition(byte index, byte id, out byte[] data)
        {
            // Steps in order: enable diagnosis, read the partition geometry, allocate sectorSize ×
            // sectorCount bytes, get the maximum reply content from the path information, then
            // read every sector in chunks. Every failure returns false at once, so the final
            // SetDiagnosis(false) runs only on success. After allocation, data is non-null but may
            // be only partly filled when false is returned.
            data = null;
            if (!SetDiagnosis(index, true))
            {
                return false;
            }
            UInt16 sectorSize;
            UInt16 sectorCount;
            UInt16 wordSize;
            if (!GetDataPartitionInformation(index, id, out sectorSize, out sectorCount, out wordSize))
            {
                return false;
            }
            UInt32 dataSize = (UInt32)sectorSize * (UInt32)sectorCount;
            data = new byte[dataSize];
            PathInformation pathInformation;
            if (!GetPathInformation(index, out pathInformation))
            {
                return false;
            }
            // The per-read limit is rounded down to whole words: a limit of 56 with 4-byte words
            // stays 56, and with 3-byte words becomes 54.
            UInt32 maxDataContentSize = (pathInformation.MaxInDataContentSize / wordSize * wordSize);
            for (int totalSectorIndex = 0; totalSectorIndex < sectorCount; totalSectorIndex++)
            {
                UInt16 offset = 0;
                while (offset < sectorSize)
                {
                    // After a short read the offset may sit mid-word, so it is moved back to the
                    // start of that word and the word is read again.
                    offset = (UInt16)(offset / wordSize * wordSize);
                    // Bytes left in the sector, rounded up to whole words and capped at the limit.
                    // With sectorSize 256, 4-byte words and a limit of 56, reads start at 0, 56,
                    // 112, 168 and 224; the last one asks for 32 bytes and ends at 256.
                    int length = ((sectorSize - offset) + wordSize - 1) / wordSize * wordSize;
                    if (length > maxDataContentSize)
                    {
                        length = (int)maxDataContentSize;
                    }
                    byte[] temp;
                    UInt16 actualLength;
                    if (!ReadDataBlock(index, id, (UInt16)totalSectorIndex, offset, (UInt16)length, out temp, out actualLength))
                    {
                        return false;
                    }
                    // Stops a reply longer than requested from writing past the end of the
                    // partition buffer.
                    if ((long)totalSectorIndex * sectorSize + offset + actualLength > data.Length)
                    {
                        return false;
                    }
                    System.Array.Copy(temp, 0, data, totalSectorIndex * sectorSize + offset, actualLength);
                    // A length of 0 would never advance this loop, so it fails the read.
                    if (actualLength == 0)
                    {
                        return false;
                    }
                    offset += actualLength;
                }
            }
            SetDiagnosis(index, false);
            return true;
        }
        /// <summary>
        /// 将图像处理器参数保存到交换存储器
        /// </summary>
        /// <param name="index">组件号</param>
        /// <returns>成功true 失败false</returns>
        public bool CreateImageProcessorParameterToSwap(byte index)
        {
            // Set-style commands succeed only on a Token_Ack reply; Token_Data, Nak, Stall or no
            // reply all count as failure.
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.CreateImageProcessorParameterToSwap, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 设置相机工作模式
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="value">相机工作模式</param>
        /// <returns>成功true 失败false</returns>
        public bool SetCameraWorkingMode(byte index, byte value)
        {
            byte[] payload = new byte[1];
            payload[0] = value;
            // The mode byte goes out unchanged as the only payload byte.
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetCameraWorkingMode, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends 0x01 or 0x00. ReadDataPartition and WriteDataPartition switch this on before any
        /// partition transfer.
        /// </summary>
        public bool SetDiagnosis(byte index, bool value)
        {
            byte[] payload = new byte[1];
            if (value)
            {
                payload[0] = 0x01;
            }
            else
            {
                payload[0] = 0x00;
            }
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetDiagnosis, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetExposure(byte index, UInt16 value)
        {
            // Little-endian 16-bit payload: 300 becomes 0x2C, 0x01, the layout GetExposure
            // decodes.
            byte[] payload = new byte[2];
            payload[0] = (byte)((value) & 0xFF);
            payload[1] = (byte)((value >> 8) & 0xFF);
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetExposure, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetLightSourceEnabled(byte index, bool isEnabled)
        {
            // Sends 0x01 or 0x00; GetLightSourceEnabled treats any nonzero byte as on.
            byte[] payload = new byte[1];
            if (isEnabled)
            {
                payload[0] = 0x01;
            }
            else
            {
                payload[0] = 0x00;
            }
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetLightSourceEnabled, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 轮询组件状态设置
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="value">状态掩码</param>
        /// <returns>成功true 失败false</returns>
        public bool SetPollingComponentsStatus(byte index, byte value)
        {
            byte[] payload = new byte[1];
            payload[0] = value;
            // The status mask is sent as one payload byte.
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetPollingComponentsStatus, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 设置轮询数据报告
        /// </summary>
        /// <param name="index">组件号</param>
        /// <returns>成功true 失败false</returns>
        public bool SetPollingDataReport(byte index)
        {
            // A command with no payload; success is a Token_Ack reply, as for
            // SetPollingDataNotReport below.
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetPollingDataReport, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 设置轮询不报告
        /// </summary>
        /// <param name="index">组件号</param>
        /// <returns>成功true 失败false</returns>
        public bool SetPollingDataNotReport(byte index)
        {
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetPollingDataNotReport, null);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetSerialNumber(byte index, byte[] value)
        {
            // The value goes out as the payload as it is: null sends none, and GetCommand keeps at
            // most 54 bytes.
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetChipSerialNumber, value);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 设置垂直方向上的每个像素行的偏移量
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="value">偏移量</param>
        /// <returns>成功true 失败false</returns>
        public bool SetVerticalOffset(byte index, sbyte value)
        {
            byte[] payload = new byte[1];
            // Two's complement byte: -1 is sent as 0xFF.
            payload[0] = (byte)value;
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SetVerticalOffset, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 从交换存储器加载数据
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="length">要保存的数据长度</param>
        public bool SwapLoad(byte index, byte id, UInt16 length)
        {
            // Payload: partition id, then the little-endian 16-bit length. SwapSave below uses the
            // same layout.
            byte[] payload = new byte[3];
            payload[0] = id;
            payload[1] = (byte)((length) & 0xFF);
            payload[2] = (byte)((length >> 8) & 0xFF);
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SwapLoad, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 从交换存储器保存数据
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="length">要保存的数据长度</param>
        public bool SwapSave(byte index, byte id, UInt16 length)
        {
            byte[] payload = new byte[3];
            payload[0] = id;
            payload[1] = (byte)((length) & 0xFF);
            payload[2] = (byte)((length >> 8) & 0xFF);
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.SwapSave, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 擦除存储分区扇区
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <param name="sectorIndex">扇区编号</param>
        /// <returns>成功true 失败false</returns>
        private bool DataPartitionErase(byte index, byte id, UInt16 sectorIndex)
        {
            // Used only by WriteDataPartition, which erases each sector of the partition before
            // writing. The payload is the id plus a little-endian sector index.
            byte[] payload = new byte[3];
            payload[0] = id;
            payload[1] = (byte)((sectorIndex) & 0xFF);
            payload[2] = (byte)((sectorIndex >> 8) & 0xFF);
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.DataPartitionErase, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 写存储块
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">存储分区类型编号</param>
        /// <param name="sectorIndex">扇区编号</param>
        /// <param name="offset">偏移量</param>
        /// <param name="data">字节数组</param>
        public bool WriteDataBlock(byte index, byte id, UInt16 sectorIndex, UInt16 offset, byte[] data)
        {
            // A 7-byte header (id, sector, offset, length as little-endian 16-bit values) followed
            // by the data. Because GetCommand carries at most 54 payload bytes, at most 47 data
            // bytes fit after this header.
            byte[] payload = new byte[7 + data.Length];
            payload[0] = id;
            payload[1] = (byte)((sectorIndex) & 0xFF);
            payload[2] = (byte)((sectorIndex >> 8) & 0xFF);
            payload[3] = (byte)((offset) & 0xFF);
            payload[4] = (byte)((offset >> 8) & 0xFF);
            payload[5] = (byte)((data.Length) & 0xFF);
            payload[6] = (byte)((data.Length >> 8) & 0xFF);
            Array.Copy(data, 0, payload, 7, data.Length);
            byte[] command = GetCommand(index, TokenID.Token_Set, CommandID.DataPartitionWrite, payload);
            byte[] commandResult = CommandExecute(command);
            if (commandResult[3] == TokenID.Token_Ack)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 写数据存储分区
        /// </summary>
        /// <param name="index">组件号</param>
        /// <param name="id">数据分区类型编号</param>
        /// <param name="value">字节数组</param>
        public bool WriteDataPartition(byte index, byte id, byte[] value)
        {
            // Steps in order: enable diagnosis, read the geometry, check the capacity, erase every
            // sector, read the path limits, then write in chunks. Each step returns false at once
            // on failure.
            if (!SetDiagnosis(index, true))
            {
                return false;
            }
            UInt16 sectorSize;
            UInt16 sectorCount;
            UInt16 wordSize;
            if (!GetDataPartitionInformation(index, id, out sectorSize, out sectorCount, out wordSize))
            {
                return false;
            }
            // A null value, or one larger than the partition, fails before any sector is erased.
            if (value == null || sectorSize * sectorCount < value.Length)
            {
                return false;
            }
            for (int totalSectorIndex = 0; totalSectorIndex < sectorCount; totalSectorIndex++)
            {
                if (!DataPartitionErase(index, id, (UInt16)totalSectorIndex))
                {
                    return false;
                }
            }
            PathInformation pathInformation;
            if (!GetPathInformation(index, out pathInformation))
            {
                return false;
            }
            // Eight bytes are taken off the output limit, and the rest is rounded down to whole
            // words to give the largest chunk per write.
            UInt16 maxSectorContentSize = (UInt16)((pathInformation.MaxOutSetContentSize - 8) / wordSize * wordSize);
            int offset = 0;
            while (offset < value.Length)
            {
                // The running offset is split into a sector and a word-aligned column, and the
                // offset is rebuilt from them. With sectorSize 256, 4-byte words, a chunk limit of
                // 40 and a 300-byte value, writes start at 0, 40 and so on up to 240. The write at
                // 240 is cut to the 16 bytes left in sector 0, then sector 1 takes 40 bytes and
                // finally 4.
                UInt16 sectorIndex = (UInt16)(offset / sectorSize);
                UInt16 columnIndex = (UInt16)(offset % sectorSize);
                columnIndex = (UInt16)(columnIndex / wordSize * wordSize);
                offset = sectorIndex * sectorSize + columnIndex;
                // A chunk never crosses a sector boundary and never reads past the end of the
                // value.
                UInt16 length = (UInt16)Math.Min(sectorSize - columnIndex, value.Length - offset);
                if (length > maxSectorContentSize)
                {
                    length = maxSectorContentSize;
                }
                byte[] temp = new byte[length];
                Array.Copy(value, offset, temp, 0, temp.Length);
                if (!WriteDataBlock(index, id, sectorIndex, columnIndex, temp))
                {
                    return false;
                }
                offset += length;
            }
            return true;
        }
    }

    /// <summary>
    /// Event data for one reassembled input message.
    /// </summary>
    public class InputReportEventArgs : EventArgs
    {
        public byte[] InputReportData;

        internal InputReportEventArgs(byte[] buffer)
        {
            // The buffer is copied, so each event owns its array and later reads cannot change it.
            InputReportData = new byte[buffer.Length];
            Buffer.BlockCopy(buffer, 0, InputReportData, 0, buffer.Length);
        }
    }
}
