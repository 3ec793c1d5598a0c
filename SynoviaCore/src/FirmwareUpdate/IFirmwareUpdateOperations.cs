/*
 * Single firmware update steps against the machine: upload with a timestamp, initialize with a
 * timestamp, activate the chosen devices, then start, validate and reboot. It also offers a busy
 * check and progress reporting to a listener. Events signal when the update finishes and when
 * reconnecting fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Synovia.Core.Connectivity;

namespace Synovia.Core.FirmwareUpdate
{
    public interface IFirmwareUpdateOperations
    {
        Task UploadFirmwareAsync(IFirmwareUpdate update, int timestamp, CancellationToken cancellationToken, IProgress<double> progress);
        Task InitializeUpdateAsync(int timestamp);
        Task ActivateUpdateAsync(IEnumerable<string> deviceIds);
        Task StartUpdateAsync();
        Task ValidateUpdateAsync(IEnumerable<string> deviceIds);
        Task RebootTargetAsync(string connectivityDeviceUpdateVersion = null);
        Task<bool> IsBusyAsync();
        Task ReportProgress(IFirmwareUpdateProgressListener progressListener);
        event EventHandler<EventArgs> FirmwareUpdateFinished;
        event EventHandler<ConnectionFailedEventArgs> ReconnectingFailed;
    }
}
