/*
 * Exchanges messages with devices over USB through eight Request methods that send and eight Read
 * methods that await a typed response. Each Request has a Read counterpart of the same name, for
 * example RequestDeviceUpdateStart with ReadDeviceUpdateStartResponse. The update calls cover
 * system start and stop, per-device start with update type, size and checksum, data writes,
 * finalize and status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.Wbf;

namespace Synovia.Core.USB
{

    public interface IUsbMessaging
    {

        /// <summary>
        /// Settable list of device IDs as ushort, the same type the per-device requests take.
        /// </summary>
        List<ushort> DevicesOnBoard { get; set; }

        void RequestDeviceInfo(ushort deviceId);

        void RequestSystemInfo();

        void RequestSystemUpdateStart();

        void RequestDeviceUpdateStart(ushort deviceId, UpdateType updateType, ulong updateSize, UInt32 checksum);

        /// <summary>
        /// The offset is a UInt16 with a maximum of 65535, much narrower than the ulong update size
        /// given to RequestDeviceUpdateStart.
        /// </summary>
        void RequestDataWrite(UInt16 offset, byte[] data);

        void RequestDeviceUpdateFinalize();

        void RequestDeviceUpdateStatus();

        void RequestSystemUpdateStop();

        Task<WbfDeviceInfoFile> ReadDeviceInfo();

        /// <summary>
        /// This is the only Read method that returns a bare Task with no result.
        /// </summary>
        Task ReadSystemInfoResponse();

        Task<SystemUpdateStartResponse> ReadSystemUpdateStartResponse();

        Task<DeviceUpdateStartResponse> ReadDeviceUpdateStartResponse();

        Task<WriteDataResponse> ReadWriteDataResponse();

        Task<DeviceUpdateFinalizeResponse> ReadDeviceUpdateFinalizeResponse();

        Task<DeviceUpdateStatusResponse> ReadDeviceUpdateStatusResponse();

        Task<SystemUpdateStopResponse> ReadSystemUpdateStopResponse();
    }
}
