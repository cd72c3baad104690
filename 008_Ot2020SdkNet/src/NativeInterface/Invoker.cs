/*
 * Declares the managed binding to the native Ot2020 library. Each public static readonly delegate
 * field stands for one exported function named by its UnmanagedDll entry point, and a matching
 * nested delegate type fixes that function's StdCall signature. The fields are never assigned in
 * this class; the static constructor hands the type to NativeLibraryLoader.Assign, and C# runs it
 * before any member is first used. Most functions take a device handle from Ot2020OpenDevice plus
 * a component index, and return a byte result. Their readings come back through out parameters or
 * through memory the caller owns. Two helpers wrap the version query and device enumeration into
 * managed types.
 */
using Galdetix.Helpers;
using Ot2020.Sdk.Net.Types;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ot2020.Sdk.Net.NativeInterface
{
    /// <summary>
    /// All members are static, so every caller in the process shares one set of native bindings. If
    /// loading fails inside the static constructor, the first member touched throws
    /// TypeInitializationException, and so does every later access.
    /// </summary>
    internal static class Invoker
    {
        #region Function

        /// <summary>
        /// 函式庫版本
        /// DWORD
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetVersion))]
        public static readonly Ot2020GetVersionInvoker Ot2020GetVersion;

        /// <summary>
        /// 列舉裝置
        /// DWORD
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020EnumerateDevices))]
        public static readonly Ot2020EnumerateDevicesInvoker Ot2020EnumerateDevices;

        /// <summary>
        /// 開啟裝置
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020OpenDevice))]
        public static readonly Ot2020OpenDeviceInvoker Ot2020OpenDevice;

        /// <summary>
        /// 關閉裝置
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020CloseDevice))]
        public static readonly Ot2020CloseDeviceInvoker Ot2020CloseDevice;

        /// <summary>
        /// 交換影像結果
        /// TouchProcessor.GetSingleScanImage, TouchProcessor.GetContinuousScanImage
        /// CoverdProcessor.GetSingleScanImage, TouchProcessor.GetContinuousScanImage
        /// HoverProcessoe.GetSingleScanImage, HoverProcessor.GetContinuousScanImage
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020ExchangeImageResult))]
        public static readonly Ot2020ExchangeImageResultInvoker Ot2020ExchangeImageResult;

        /// <summary>
        /// 取得韌體版本
        /// Root.FirmwareVersion
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetFirmwareVersion))]
        public static readonly Ot2020GetFirmwareVersionInvoker Ot2020GetFirmwareVersion;

        /// <summary>
        /// 取得介面
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020CheckInterface))]
        public static readonly Ot2020CheckInterfaceInvoker Ot2020CheckInterface;

        /// <summary>
        /// 取得組件數量
        /// NineRoot.GetResourceCount
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetComponentCount))]
        public static readonly Ot2020GetComponentCountInvoker Ot2020GetComponentCount;

        /// <summary>
        /// 取得路徑資訊
        /// LogicPath.GetCharacteristic
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetPathInformation))]
        public static readonly Ot2020GetPathInformationInvoker Ot2020GetPathInformation;

        /// <summary>
        /// 取得UUID
        /// NineRoot.GetUuid
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetComponentUuid))]
        public static readonly Ot2020GetComponentUuidInvoker Ot2020GetComponentUuid;

        /// <summary>
        /// 全部觸發
        /// NineRoot.TriggerAll
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020TriggerAll))]
        public static readonly Ot2020TriggerAllInvoker Ot2020TriggerAll;

        /// <summary>
        /// 取得Data分區ID
        /// GetResource
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetAllDataPartitionId))]
        public static readonly Ot2020GetAllDataPartitionIdHandler Ot2020GetAllDataPartitionId;

        /// <summary>
        /// 獲得Data分割區資訊
        /// DataPartition.GetCharacteristic
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionInformation))]
        public static readonly Ot2020GetDataPartitionInformationHandler Ot2020GetDataPartitionInformation;

        /// <summary>
        /// 取得資料分區編程時間
        /// DataPartition.GetProgramTime
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionDuration))]
        public static readonly Ot2020GetDataPartitionDurationHandler Ot2020GetDataPartitionDuration;

        /// <summary>
        /// 抹除資料分區
        /// DataPartition.Erase
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020DataPartitionErase))]
        public static readonly Ot2020DataPartitionEraseHandler Ot2020DataPartitionErase;

        /// <summary>
        /// 讀取資料分區
        /// DataPartition.Read
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020DataPartitionRead))]
        public static readonly Ot2020DataPartitionReadHandler Ot2020DataPartitionRead;

        /// <summary>
        /// 寫入資料分區
        /// DataPartition.Write
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020DataPartitionWrite))]
        public static readonly Ot2020DataPartitionWriteHandler Ot2020DataPartitionWrite;

        /// <summary>
        /// 取得影像校正資料分區ID
        /// DataHolder.ImageCalibratingDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionIdImageCalibrating))]
        public static readonly Ot2020GetDataPartitionIdImageCalibratingHandler Ot2020GetDataPartitionIdImageCalibrating;

        /// <summary>
        /// 取得影像處理參數資料分區ID
        /// DataHolder.ImageProcessorParameterDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionIdImageProcessorParameter))]
        public static readonly Ot2020GetDataPartitionIdImageProcessorParameterHandler Ot2020GetDataPartitionIdImageProcessorParameter;

        /// <summary>
        /// 取得螢幕佈局資料分區ID
        /// DataHolder.TouchScreenLayoutConfigurationDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionIdTouchScreenLayout))]
        public static readonly Ot2020GetDataPartitionIdTouchScreenLayoutHandler Ot2020GetDataPartitionIdTouchScreenLayout;

        /// <summary>
        /// 取得影像資訊
        /// ImageCollector.GetInformation
        /// ImageCollector.GetImageInformation
        /// GRayImageSource.GetImageSourceCharacteristic
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetImageInformation))]
        public static readonly Ot2020GetImageInformationInvoker Ot2020GetImageInformation;

        /// <summary>
        /// 取得音頻資訊
        /// ImageCollector.GetSoundWaveInformation
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetSoundWaveInformation))]
        public static readonly Ot2020GetSoundWaveInformationInvoker Ot2020GetSoundWaveInformation;

        /// <summary>
        /// 取得音波處理參數資料分割區ID
        /// DataHolder.SoundWaveProcessorParameterDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDataPartitionIdSoundWaveProcessorParameter))]
        public static readonly Ot2020GetDataPartitionIdSoundWaveProcessorParameterHandler Ot2020GetDataPartitionIdSoundWaveProcessorParameter;

        /// <summary>
        /// 取得影像資料
        /// GRayImageSource.GetImageSourceCharacteristic
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetImageData))]
        public static readonly Ot2020GetImageDataInvoker Ot2020GetImageData;

        /// <summary>
        /// 取得垂直偏移量
        /// CoveredProcessor.GetVerticalOffset
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetVerticalOffset))]
        public static readonly Ot2020GetVerticalOffsetInvoker Ot2020GetVerticalOffset;

        /// <summary>
        /// 設定垂直偏移量
        /// CoveredProcessor.SetVerticalOffset
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetVerticalOffset))]
        public static readonly Ot2020SetVerticalOffsetInvoker Ot2020SetVerticalOffset;

        /// <summary>
        /// 取得曝光
        /// TouchProcessor.GetExposure
        /// CoveredProcessor.GetExposure
        /// HoverProcessor.GetExposure
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetExposure))]
        public static readonly Ot2020GetExposureInvoker Ot2020GetExposure;

        /// <summary>
        /// 設定曝光
        /// TouchProcessor.SetExposure
        /// CoveredProcessor.SetExposure
        /// HoverProcessor.SetExposure
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetExposure))]
        public static readonly Ot2020SetExposureInvoker Ot2020SetExposure;

        /// <summary>
        /// 取得光源
        /// CoveredProcessor.GetLightSource
        /// HoverProcessor.Get.GetLightSource
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetLightSource))]
        public static readonly Ot2020GetLightSourceInvoker Ot2020GetLightSource;

        /// <summary>
        /// 設定光源
        /// CoveredProcessor.SetLightSource
        /// HoverProcessor.SetLightSource
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetLightSource))]
        public static readonly Ot2020SetLightSourceInvoker Ot2020SetLightSource;

        /// <summary>
        /// 取得診斷結果
        /// TouchProcessor.GetDiagnosticResult
        /// CoveredProcessor.GetDiagnosticResult
        /// HoverProcessor.GetDiagnosticResult
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDiagnosis))]
        public static readonly Ot2020GetDiagnosisInvoker Ot2020GetDiagnosis;

        /// <summary>
        /// 設定診斷
        /// TouchProcessor.SetDiagnosticEnabled
        /// CoveredProcessor.SetDiagnosticEnabled
        /// HoverProcessor.SetDiagnosticEnabled
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetDiagnosis))]
        public static readonly Ot2020SetDiagnosisInvoker Ot2020SetDiagnosis;

        /// <summary>
        /// 建立接收
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020CreateReceiving))]
        public static readonly Ot2020CreateReceivingInvoker Ot2020CreateReceiving;

        /// <summary>
        /// 刪除接收
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020DeleteReceiving))]
        public static readonly Ot2020DeleteReceivingInvoker Ot2020DeleteReceiving;

        /// <summary>
        /// 取得交換區大小
        /// SwappableMemory.GetCapacitySize
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetSwapCapacity))]
        public static readonly Ot2020GetSwapCapacityInvoker Ot2020GetSwapCapacity;

        /// <summary>
        /// 從交換區讀取
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SwapRead))]
        public static readonly Ot2020SwapReadInvoker Ot2020SwapRead;

        /// <summary>
        /// 寫入交換區
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SwapWrite))]
        public static readonly Ot2020SwapWriteInvoker Ot2020SwapWrite;

        /// <summary>
        /// 取得影像處理參數大小
        /// TouchProcessor.GetImageProcessorParameterSize
        /// CoveredProcessor.GetImageProcessorParameterSize
        /// HoverProcessor.GetImageProcessorParameterSize
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetImageProcessorParameterSize))]
        public static readonly Ot2020GetImageProcessorParameterSizeInvoker Ot2020GetImageProcessorParameterSize;

        /// <summary>
        /// 建立影像處理參數到交換區
        /// TouchProcessor.CreateImageProcessorParameterToSwap
        /// CoveredProcessor.CreateImageProcessorParameterToSwap
        /// HoverProcessor.CreateImageProcessorParameterToSwap
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020CreateImageProcessorParameterToSwap))]
        public static readonly Ot2020CreateImageProcessorParameterToSwapInvoker Ot2020CreateImageProcessorParameterToSwap;

        /// <summary>
        /// 存檔交換區
        /// DataHolder.SaveToDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SwapSave))]
        public static readonly Ot2020SwapSaveInvoker Ot2020SwapSave;

        /// <summary>
        /// 讀取交換區
        /// DataHolder.LoadFromDataPartition
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SwapLoad))]
        public static readonly Ot2020SwapLoadInvoker Ot2020SwapLoad;

        /// <summary>
        /// 取得輪詢資料資訊
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetPollingDataInformation))]
        public static readonly Ot2020GetPollingDataInformationInvoker Ot2020GetPollingDataInformation;

        /// <summary>
        /// 輪詢取得元件
        /// PollingForwarder.GetPollableResources
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetPollingComponents))]
        public static readonly Ot2020GetPollingComponentsInvoker Ot2020GetPollingComponents;

        /// <summary>
        /// 取得鍵值
        /// PollingForwarder.GetDomainTag
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetDeviceTag))]
        public static readonly Ot2020GetDeviceTagInvoker Ot2020GetDeviceTag;

        /// <summary>
        /// 設定輪詢資料報告
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetPollingDataReport))]
        public static readonly Ot2020SetPollingDataReportInvoker Ot2020SetPollingDataReport;

        /// <summary>
        /// 設定輪詢資料不報告
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetPollingDataNotReport))]
        public static readonly Ot2020SetPollingDataNotReportInvoker Ot2020SetPollingDataNotReport;

        /// <summary>
        /// 設定相機功作模式
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetCameraWorkingMode))]
        public static readonly Ot2020SetCameraWorkingModeInvoker Ot2020SetCameraWorkingMode;

        /// <summary>
        /// 設定裝置重置
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetDeviceReset))]
        public static readonly Ot2020SetDeviceResetInvoker Ot2020SetDeviceReset;

        /// <summary>
        /// 序號 設定
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetSerialNumber))]
        public static readonly Ot2020SetSerialNumberInvoker Ot2020SetSerialNumber;

        /// <summary>
        /// 序號 取得
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetSerialNumber))]
        public static readonly Ot2020GetSerialNumberInvoker Ot2020GetSerialNumber;

        /// <summary>
        /// 取得輪詢元件狀態
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020GetPollingComponentsStatus))]
        public static readonly Ot2020GetPollingComponentsStatusInvoker Ot2020GetPollingComponentsStatus;

        /// <summary>
        /// 設定輪詢元件狀態
        /// </summary>
        [UnmanagedDll(EntryPoint = nameof(Ot2020SetPollingComponentsStatus))]
        public static readonly Ot2020SetPollingComponentsStatusInvoker Ot2020SetPollingComponentsStatus;

        #endregion Function

        /// <summary>
        /// C# runs this once, before the first access to any static field or method of Invoker, so
        /// callers have no separate initialisation step to remember.
        /// </summary>
        static Invoker()
        {
            // The delegate fields above are readonly and assigned nowhere else in this class, so
            // their values depend entirely on this call, which receives this type and the library
            // name "Ot2020". A field left unset stays null and throws NullReferenceException when
            // invoked.
            NativeLibraryLoader.Assign(typeof(Invoker), "Ot2020");
        }

        /// <summary>
        /// 取得函式庫版本
        /// </summary>
        /// <returns></returns>
        public static Version GetSdkVersion()
        {
            // This function takes no device handle and returns void, so it can be called before
            // any device is opened and there is no result byte to check. The four parts arrive
            // only through the out parameters.
            Ot2020GetVersion.Invoke(out byte major, out byte minor, out ushort build, out ushort revision);
            // Byte and ushort widen to int and are never negative, so the Version constructor
            // cannot reject them; for example major 1, minor 2, build 300 and revision 4 give
            // 1.2.300.4.
            return new Version(major, minor, build, revision);
        }

        /// <summary>
        /// 列舉設備
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<DeviceDescription> EnumerateDevices()
        {
            // Filled only by the callback below while the native call runs; it comes back empty
            // when no device is reported.
            var dev = new List<DeviceDescription>();
            // The lambda captures dev, so each callback appends straight into the list. The
            // callback's destination argument goes unused, because the list is reached through the
            // closure and IntPtr.Zero is passed as destination.
            DeviceCallback c = (destination, path, sn) =>
            {
                // PtrToStringAuto reads a null-terminated string in the platform default encoding
                // (UTF-16 on Windows) and yields null for a zero pointer. Both strings are copied
                // into managed memory here, so nothing keeps pointing at native buffers after the
                // callback returns.
                dev.Add(DeviceDescription.Create(Marshal.PtrToStringAuto(path), Marshal.PtrToStringAuto(sn)));
            };

            // Only callbacks made before this call returns reach the result, since dev is returned
            // right afterwards without waiting for anything else.
            Invoker.Ot2020EnumerateDevices(TypeConverter.DeviceCallbackToPtr(c), IntPtr.Zero);

            // The raw function pointer does not keep c reachable. Without KeepAlive the GC could
            // collect the delegate while native code is still calling through that pointer, and
            // the process would crash. Placing it after the call keeps c alive for the whole
            // enumeration.
            GC.KeepAlive(c);

            // The list is complete at this point, so enumerating the result never calls native
            // code again.
            return dev;
        }

        #region Invoker

        /// <summary>
        /// The caller supplies buffer with room for capacity bytes, which is at most 255 because
        /// capacity is a byte; length reports how many bytes were written. Here, as with every nint
        /// buffer parameter below, only an address crosses by value. [Out] therefore marshals
        /// nothing back, and the caller allocates and frees that memory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020ExchangeImageResultInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]nint buffer
            , [In]byte capacity
            , [Out]out byte length
            );

        /// <summary>
        /// Unlike nearly all other signatures, this one takes no device and returns void; its
        /// output is the same four-part layout that GetSdkVersion turns into a Version.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Ot2020GetVersionInvoker(
            [Out]out byte major
            , [Out]out byte minor
            , [Out]out ushort build
            , [Out]out ushort revision
            );

        /// <summary>
        /// callback must be an unmanaged pointer to a DeviceCallback, as
        /// TypeConverter.DeviceCallbackToPtr builds. The delegate behind it has to stay reachable
        /// until this returns. destination is an opaque pointer; EnumerateDevices passes zero for
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Ot2020EnumerateDevicesInvoker(
            [In]nint callback
            , [In]nint destination
            );

        /// <summary>
        /// path is an unmanaged string pointer, such as one from TypeConverter.StringToPtr, which
        /// must not be disposed before this call returns. device receives the handle that the other
        /// functions take as their first argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020OpenDeviceInvoker(
            [In]nint path
            , [Out]out nint device
            );

        /// <summary>
        /// Takes the handle from Ot2020OpenDevice and returns nothing, so closing gives no result
        /// byte to check, unlike the per-component calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Ot2020CloseDeviceInvoker(
            [In]nint device
            );

        /// <summary>
        /// componentIndex selects which component answers. The four version numbers share
        /// GetSdkVersion's byte/byte/ushort/ushort layout, with an extra single char type read out
        /// ahead of them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetFirmwareVersionInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out char type
            , [Out]out byte major
            , [Out]out byte minor
            , [Out]out ushort build
            , [Out]out ushort revision
            );

        /// <summary>
        /// result is a bool out parameter with no MarshalAs, so it crosses as the default 4-byte
        /// Win32 BOOL. interfaceId is a raw byte code, such as TypeConverter.InterfaceId produces.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020CheckInterfaceInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte interfaceId
            , [Out]out bool result
            );

        /// <summary>
        /// The count comes back as a byte, so it is at most 255.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetComponentCountInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte result
            );

        /// <summary>
        /// Besides componentIndex this takes a componentIndexOffset. responseDelayUs is a ushort,
        /// so it is at most 65535. Separate uint limits come back for get, set and exchange content
        /// and for incoming data.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetPathInformationInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte componentIndexOffset
            , [Out]out ushort responseDelayUs
            , [Out]out uint maxOutGetContentSize
            , [Out]out uint maxOutSetContentSize
            , [Out]out uint maxOutExchangeContentSize
            , [Out]out uint maxInDataContentSize
            );

        /// <summary>
        /// Same caller-owned buffer pattern as Ot2020ExchangeImageResult, but with capacity placed
        /// before buffer in the argument list. length is at most 255 because it is a byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetComponentUuidInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte capacity
            , [Out]nint buffer
            , [Out]out byte length
            );

        /// <summary>
        /// Takes only the device and component and returns just the result byte; nothing else comes
        /// back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020TriggerAllInvoker(
            [In]nint device
            , [In]byte componentIndex
            );

        /// <summary>
        /// ids must have room for maxLength bytes. Each id is one byte, the same width the
        /// partition calls below take as id; actualLength reports how many were written.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetAllDataPartitionIdHandler(
            [In]nint device
            , [In]byte componentIndex
            , [Out]nint ids
            , [In]byte maxLength
            , [Out]out byte actualLength
            );

        /// <summary>
        /// Each value is at most 65535. C# computes a product such as sectorSize times sectorCount
        /// in int, so 4096 × 16 gives 65536 without wrapping.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionInformationHandler(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [Out]out ushort sectorSize
            , [Out]out ushort sectorCount
            , [Out]out ushort wordSize
            );

        /// <summary>
        /// total and rest are both ushort, so neither can report more than 65535.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionDurationHandler(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [Out]out ushort total
            , [Out]out ushort rest
            );

        /// <summary>
        /// Addresses one sector by its ushort index within the partition named by id; no offset or
        /// length is involved.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020DataPartitionEraseHandler(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [In]ushort sectorIndex
            );

        /// <summary>
        /// offset and maxLength are ushort, so one call moves at most 65535 bytes. data must point
        /// to at least maxLength bytes of caller memory, and actualLength reports how many were
        /// filled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020DataPartitionReadHandler(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [In]ushort sectorIndex
            , [In]ushort offset
            , [In]ushort maxLength
            , [Out]nint data
            , [Out]out ushort actualLength
            );

        /// <summary>
        /// Reads length bytes from data, so that memory must hold them and remain allocated until
        /// the call returns. Unlike the read, it gets no count of bytes actually written.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020DataPartitionWriteHandler(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [In]ushort sectorIndex
            , [In]ushort offset
            , [In]ushort length
            , [In]nint data
            );

        /// <summary>
        /// Returns the one-byte partition id that the Ot2020DataPartition* calls and
        /// Ot2020SwapSave/Ot2020SwapLoad take as id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionIdImageCalibratingHandler(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Same shape as the other partition id getters: one byte id out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionIdTouchScreenLayoutHandler(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Same shape as the other partition id getters: one byte id out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionIdImageProcessorParameterHandler(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// By the parameter names, a frame is width × height × bytesPerPixel bytes; 640 × 480 × 2
        /// gives 614400. That is more than a ushort holds, but it fits the uint offset and length
        /// of Ot2020GetImageData.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetImageInformationInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte bytesPerPixel
            , [Out]out ushort width
            , [Out]out ushort height
            );

        /// <summary>
        /// byteOrder is a raw byte. TypeConverter's ByteOrder extension maps 1 to LittleEndian, 2
        /// to BigEndian and 0 to Unknown, and throws for any other value. minValue and maxValue are
        /// uint.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetSoundWaveInformationInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte bytesPerSample
            , [Out]out ushort samplesPerFrame
            , [Out]out uint minValue
            , [Out]out uint maxValue
            , [Out]out byte byteOrder
            );

        /// <summary>
        /// Same shape as the other partition id getters: one byte id out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDataPartitionIdSoundWaveProcessorParameterHandler(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Reads a window of the image starting at offset, so a frame can be fetched in chunks. For
        /// example, 614400 bytes in 65536-byte chunks takes 10 calls, the last covering 24576
        /// bytes. data must hold at least length bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetImageDataInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]uint offset
            , [In]uint length
            , [Out]nint data
            , [Out]out uint actualLength
            );

        /// <summary>
        /// sbyte, so the offset ranges from -128 to 127 and can be negative.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetVerticalOffsetInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out sbyte value
            );

        /// <summary>
        /// Takes the same sbyte as the getter, so values from Ot2020GetVerticalOffset can be passed
        /// straight back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetVerticalOffsetInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]sbyte value
            );

        /// <summary>
        /// ushort value, 0 to 65535.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetExposureInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out ushort value
            );

        /// <summary>
        /// Same ushort as Ot2020GetExposure, so a read value can be written back unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetExposureInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]ushort value
            );

        /// <summary>
        /// One byte value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetLightSourceInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Same byte as Ot2020GetLightSource.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetLightSourceInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte value
            );

        /// <summary>
        /// One byte value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDiagnosisInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Takes one byte as the getter returns, though the getter and setter names differ.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetDiagnosisInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte value
            );

        /// <summary>
        /// Lacking UnmanagedFunctionPointer, this delegate marshals with the default Winapi
        /// convention, which is StdCall on Windows. bufferLength is a byte, so each delivery
        /// carries at most 255 bytes. buffer belongs to the native side, so copy out of it before
        /// returning.
        /// </summary>
        public delegate void ReceivingProcessedImageCallback(
            [In]nint destination
            , [In]byte componentIndex
            , [In]byte frameIndex
            , [In]nint buffer
            , [In]byte bufferLength
            );

        /// <summary>
        /// Also has no UnmanagedFunctionPointer, so Winapi applies. Its uint bufferLength allows
        /// far larger deliveries than the processed-image callback.
        /// </summary>
        public delegate void ReceivingPollingDataCallback(
            [In]nint destination
            , [In]nint buffer
            , [In]uint bufferLength
            );

        /// <summary>
        /// Both delegates are turned into function pointers for this call, and the marshaller keeps
        /// them alive only while the call runs. The caller must keep references to both until
        /// Ot2020DeleteReceiving has run, or native code may call into a collected delegate.
        /// destination is also the first parameter of both callback types.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020CreateReceivingInvoker(
            [In]nint device
            , [In]ReceivingProcessedImageCallback processedImageCallback
            , [In]ReceivingPollingDataCallback pollingDataCallback
            , [In]nint destination
            , [Out]out nint receivingHandle
            );

        /// <summary>
        /// Takes only the receiving handle from Ot2020CreateReceiving, not the device; the callback
        /// delegates need to stay reachable at least until this call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020DeleteReceivingInvoker(
            [In]nint receivingHandle
            );

        /// <summary>
        /// The capacity is a ushort, matching the ushort offset and sizes of Ot2020SwapRead and
        /// Ot2020SwapWrite.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetSwapCapacityInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out ushort value
            );

        /// <summary>
        /// Reads starting at offset into data, which needs room for capacity bytes; length reports
        /// how many were filled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SwapReadInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]ushort offset
            , [In]ushort capacity
            , [Out]nint data
            , [Out]out ushort length
            );

        /// <summary>
        /// Copies length bytes from data starting at offset; data must remain allocated until the
        /// call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SwapWriteInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]ushort offset
            , [In]ushort length
            , [In]nint data
            );

        /// <summary>
        /// Size as a ushort, the same width as the swap capacity and the length taken by
        /// Ot2020SwapSave.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetImageProcessorParameterSizeInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out ushort value
            );

        /// <summary>
        /// No size or buffer is passed, only the target component.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020CreateImageProcessorParameterToSwapInvoker(
            [In]nint device
            , [In]byte componentIndex
            );

        /// <summary>
        /// Moves length bytes between the swap area and the partition named by id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SwapSaveInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [In]ushort length
            );

        /// <summary>
        /// Same parameter list as Ot2020SwapSave, so an accidental swap of the two delegates
        /// compiles; only the entry point tells them apart.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SwapLoadInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte id
            , [In]ushort length
            );

        /// <summary>
        /// type is a raw byte. TypeConverter's PollingDataType extension maps 1 to Image, 2 to
        /// SoundWave and 0 to Unknown, and throws for anything else.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetPollingDataInformationInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte type
            , [Out]out uint size
            );

        /// <summary>
        /// Caller-owned buffer of capacity bytes; length is the count written and is at most 255.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetPollingComponentsInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte capacity
            , [Out]nint data
            , [Out]out byte length
            );

        /// <summary>
        /// One byte value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetDeviceTagInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Takes no value; its counterpart Ot2020SetPollingDataNotReport has the identical
        /// signature.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetPollingDataReportInvoker(
            [In]nint device
            , [In]byte componentIndex
            );

        /// <summary>
        /// Takes no value; it has the identical signature to Ot2020SetPollingDataReport.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetPollingDataNotReportInvoker(
            [In]nint device
            , [In]byte componentIndex
            );

        /// <summary>
        /// One byte mode value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetCameraWorkingModeInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte value
            );

        /// <summary>
        /// Takes no argument beyond device and component, and returns only the result byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetDeviceResetInvoker(
            [In]nint device
            , [In]byte componentIndex
            );

        /// <summary>
        /// Sends length bytes from data, so at most 255; no capacity is involved because the data
        /// is input only.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetSerialNumberInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]nint data
            , [In]byte length
            );

        /// <summary>
        /// There is no capacity parameter, so the native side is not told how big data is. length
        /// is a byte, so the reported length never exceeds 255.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetSerialNumberInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]nint data
            , [Out]out byte length
            );

        /// <summary>
        /// One byte value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020GetPollingComponentsStatusInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [Out]out byte value
            );

        /// <summary>
        /// Same byte width as Ot2020GetPollingComponentsStatus.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate byte Ot2020SetPollingComponentsStatusInvoker(
            [In]nint device
            , [In]byte componentIndex
            , [In]byte value
            );

        #endregion Invoker
    }
}
