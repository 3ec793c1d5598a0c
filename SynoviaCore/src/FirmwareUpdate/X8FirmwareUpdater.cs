/*
 * Runs one web API update from start to finish through IFirmwareUpdateOperations, reporting a
 * FirmwareUpdateState before each step so the listener shows where a failure happened. One Unix
 * timestamp ties the upload to the init call. After start, the busy flag is polled every PollDelay
 * and each device's progress is passed on until the flag clears; then the targets are validated,
 * the machine is rebooted and the licence is marked installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Http;
using Synovia.Core.ResponseParser;
using Synovia.Core.Storage;

namespace Synovia.Core.FirmwareUpdate
{
    /// <summary>
    /// Runs the update steps over the machine's web API in the order of FirmwareUpdateState and
    /// reports each; a finished update marks its licence installed.
    /// </summary>
    public class X8FirmwareUpdater : IX8FirmwareUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger<X8FirmwareUpdater>();
        private static readonly TimeSpan PollDelay = TimeSpan.FromMilliseconds(500);

        private readonly IFirmwareUpdateOperations operations;
        private readonly IInstalledLicensesStorage installedLicensesStorage;
        private CancellationTokenSource cancellation;

        public X8FirmwareUpdater(IFirmwareUpdateOperations operations, IInstalledLicensesStorage installedLicensesStorage)
        {
            this.operations = operations;
            this.installedLicensesStorage = installedLicensesStorage;
        }

        public bool UpdateOngoing { get; private set; }

        public void CancelUpdate()
        {
            cancellation?.Cancel();
        }

        public async Task UpdateFirmwareAsync(IFirmwareUpdate update, IFirmwareUpdateProgressListener listener, IEnumerable<string> deviceIds)
        {
            // Copied once because activation and validation both read the ids, so a lazy sequence
            // is not run twice.
            var ids = deviceIds.ToList();
            // Replaced on each call, so CancelUpdate cancels the latest run.
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            UpdateOngoing = true;
            try
            {
                int timestamp = Timestamp.CreateUnixTimestamp();
                listener.Report(FirmwareUpdateState.Uploading);
                await operations.UploadFirmwareAsync(update, timestamp, token,
                    new Progress<double>(progress => listener.Report(FirmwareUpdateState.Uploading, progress))).ConfigureAwait(false);
                // Only the upload and the polling delay take the token; init, activate, start,
                // validate and reboot are not interrupted, so cancellation is checked between
                // them.
                token.ThrowIfCancellationRequested();
                listener.Report(FirmwareUpdateState.Initializing);
                await operations.InitializeUpdateAsync(timestamp).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                listener.Report(FirmwareUpdateState.Activating);
                await operations.ActivateUpdateAsync(ids).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                listener.Report(FirmwareUpdateState.Updating);
                await operations.StartUpdateAsync().ConfigureAwait(false);
                while (await operations.IsBusyAsync().ConfigureAwait(false))
                {
                    await operations.ReportProgress(listener).ConfigureAwait(false);
                    await Task.Delay(PollDelay, token).ConfigureAwait(false);
                }
                // One more report after busy clears gives each device's final state.
                await operations.ReportProgress(listener).ConfigureAwait(false);
                listener.Report(FirmwareUpdateState.Validating);
                await operations.ValidateUpdateAsync(ids).ConfigureAwait(false);
                listener.Report(FirmwareUpdateState.Rebooting);
                // The reconnect is given the connectivity device's new software version, or null
                // when the update has none. A failed reconnect raises ReconnectingFailed without
                // throwing, so the run still goes on to Done.
                await operations.RebootTargetAsync(update.DeviceUpdates
                    .FirstOrDefault(u => u.DeviceType == HemiDeviceType.ConnectivityDevice)?.SwVersion).ConfigureAwait(false);
                installedLicensesStorage.MarkLicenseInstalled(update.InstallLicense.Uuid);
                listener.Report(FirmwareUpdateState.Done, 1.0);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Firmware update cancelled");
                listener.Report(FirmwareUpdateState.Cancelled);
            }
            catch (Exception exception) when (exception is HttpException || exception is ResponseParserException)
            {
                Log.Warn($"Firmware update failed: {exception.Message}");
                listener.Report(FirmwareUpdateState.Failed, 0, exception.Message);
            }
            finally
            {
                UpdateOngoing = false;
            }
        }
    }
}
