/*
 * Sends request messages to a USB accessory and polls for the matching responses, for querying
 * devices and running a firmware update. Each Request method builds a message addressed to the
 * current receiver from the fixed Sender, serializes it and hands it to WriteRequest, which logs
 * and rethrows write failures. Each Read method calls ReadResponse, which polls the operations
 * object for a message of the expected type until one arrives or its tries run out. Callers pair a
 * request with its read, such as RequestSystemInfo followed by ReadSystemInfoResponse, which fills
 * DevicesOnBoard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.Wbf;

namespace Synovia.Core.USB
{
     public class UsbMessaging : IUsbMessaging
     {
          private readonly IUsbOperations usbOperations;

	      private const ushort Sender = 0x105;
          /// <summary>
          /// With the 10 ms delay between tries, 1500 tries wait at least about 15 seconds before
          /// giving up.
          /// </summary>
          private const int DefaultReadRetryCount = 1500;
          private const int ReadRetryDelay = 10;

          private static readonly ILog Log = LogManager.GetLogger<UsbMessaging>();

		  public List<ushort> DevicesOnBoard { get; set; }

          /// <summary>
          /// Falls back to 0 when no operations object was given.
          /// </summary>
          private ushort ReceiverId => usbOperations?.ReceiverId ?? 0;

		  public UsbMessaging(IUsbOperations usbOperations)
		  {
			  this.usbOperations = usbOperations;
		  }

          public void RequestSystemInfo()
          {
               // Unlike the other requests, this one is addressed to DeviceId.HemiRf rather than
               // ReceiverId.
               var systemInfo = new SystemInfoRequest((ushort) DeviceId.HemiRf, Sender);
               WriteRequest<SystemInfoRequest>(systemInfo.GetAsByteArray());
          }

          public void RequestDeviceInfo(ushort deviceId)
          {
               var deviceInfo = new DeviceInfoRequest(ReceiverId, Sender, deviceId);
               WriteRequest<DeviceInfoRequest>(deviceInfo.GetAsByteArray(), deviceId);
          }

          public void RequestSystemUpdateStart()
          {
               var systemUpdateStart = new SystemUpdateStartRequest(ReceiverId, Sender);
               WriteRequest<SystemUpdateStartRequest>(systemUpdateStart.GetAsByteArray());
          }

          public void RequestDeviceUpdateStart(ushort deviceId, UpdateType updateType, ulong updateSize, uint checksum)
          {
               var deviceUpdateStart = new DeviceUpdateStartRequest(
                    ReceiverId,
                    Sender,
                    deviceId,
                    (ushort)updateType,
                    updateSize,
                    checksum);
               WriteRequest<DeviceUpdateStartRequest>(deviceUpdateStart.GetAsByteArray(), deviceId);
          }

          public void RequestDataWrite(ushort offset, byte[] data)
          {
               var writeData = new WriteDataRequest(ReceiverId, Sender, offset, data);
               WriteRequest<WriteDataRequest>(writeData.GetAsByteArray());
		  }

          public void RequestDeviceUpdateFinalize()
          {
               var deviceUpdateFinalize = new DeviceUpdateFinalizeRequest(ReceiverId, Sender);
               WriteRequest<DeviceUpdateFinalizeRequest>(deviceUpdateFinalize.GetAsByteArray());
          }

          public void RequestDeviceUpdateStatus()
          {
               var deviceUpdateStatus = new DeviceUpdateStatusRequest(ReceiverId, Sender);
               WriteRequest<DeviceUpdateStatusRequest>(deviceUpdateStatus.GetAsByteArray());
          }

          public void RequestSystemUpdateStop()
          {
               var systemUpdateStop = new SystemUpdateStopRequest(ReceiverId, Sender);
               WriteRequest<SystemUpdateStopRequest>(systemUpdateStop.GetAsByteArray());
          }

          // ReSharper disable once MemberCanBeMadeStatic.Local
          private void WriteRequest<T>(byte[] message, int deviceId = -1)
               where T : CeciliaMessage
          {
               // T only names the message in logs; the default deviceId of -1 leaves the device
               // out of the log text, while callers passing a ushort id always get it included.
               var typeName = typeof(T).Name;
               var deviceAddition = string.Empty;

               if (deviceId > -1)
               {
                    deviceAddition = $" for device {deviceId}";
               }

               Log.Debug($"Writing {typeName}{deviceAddition}");

               try
               {
                    usbOperations.WriteToAccessory(message);
               }
               catch (Exception ex)
               {
                    Log.Error($"Couldn't write {typeName}{deviceAddition}: {ex.Message}");
                    // The error is logged here and rethrown so the caller still sees the original
                    // exception.
                    throw;
               }

               Log.Debug($"Wrote {typeName}{deviceAddition}");
          }

          public async Task ReadSystemInfoResponse()
          {
               var response = await ReadResponse<SystemInfoResponse>();
               // A failed read throws before this assignment, so in that case DevicesOnBoard keeps
               // its previous value.
               DevicesOnBoard = response?.DeviceIDs.ToList() ?? new List<ushort>();
          }

          public async Task<WbfDeviceInfoFile> ReadDeviceInfo()
          {
               // Passing false makes a missing reply return null instead of throwing.
               var response = await ReadResponse<DeviceInfoResponse>(false);

               return response?.WbfDeviceFile;
          }

          public async Task<SystemUpdateStartResponse> ReadSystemUpdateStartResponse()
          {
               return await ReadResponse<SystemUpdateStartResponse>();
          }

          public async Task<DeviceUpdateStartResponse> ReadDeviceUpdateStartResponse()
          {
               // 6500 tries at 10 ms allow at least about 65 seconds for the reply.
               return await ReadResponse<DeviceUpdateStartResponse>(retryCount: 6500); // It takes a while to receive reply from device
          }

          public async Task<WriteDataResponse> ReadWriteDataResponse()
          {
               return await ReadResponse<WriteDataResponse>();
          }

          public async Task<DeviceUpdateFinalizeResponse> ReadDeviceUpdateFinalizeResponse()
          {
               return await ReadResponse<DeviceUpdateFinalizeResponse>();
          }

          public async Task<DeviceUpdateStatusResponse> ReadDeviceUpdateStatusResponse()
          {
               // 100 tries at 10 ms each give up after roughly one second and return null rather
               // than throwing.
               return await ReadResponse<DeviceUpdateStatusResponse>(false, 100);
          }

          public async Task<SystemUpdateStopResponse> ReadSystemUpdateStopResponse()
          {
               return await ReadResponse<SystemUpdateStopResponse>(false);
          }

          private async Task<T> ReadResponse<T>(bool exceptionOnFail = true, int retryCount = DefaultReadRetryCount) where T : CeciliaMessage
          {
               var type = typeof(T).Name;

               T response = default(T);

               Log.Debug($"Reading {type}");

               var stopwatch = new Stopwatch();

               stopwatch.Start();

               // Each try asks for a message of type T and stops at the first non-null one; for
               // example, a reply arriving on the third try returns after two 10 ms delays.
               for (var i = retryCount; i > 0; i--)
               {
                    response = (T) usbOperations.GetMessage<T>();

                    if (response != null)
                    {
                         break;
                    }

                    await Task.Delay(ReadRetryDelay);
               }

               stopwatch.Stop();

               // When exceptionOnFail is true, running out of tries throws and reports the elapsed
               // time; otherwise null is returned and only logged.
               if (exceptionOnFail && response == null)
               {
                    throw new Exception($"Failed to read {type} (read took {stopwatch.ElapsedMilliseconds} ms)");
               }

               if (response == null)
               {
                    Log.Debug($"Failed to read {type}, skipping (read took {stopwatch.ElapsedMilliseconds} ms)");
               }
               else
               {
                    Log.Debug($"Read {type} in {stopwatch.ElapsedMilliseconds} ms");
               }

               return response;
          }
     }
}
