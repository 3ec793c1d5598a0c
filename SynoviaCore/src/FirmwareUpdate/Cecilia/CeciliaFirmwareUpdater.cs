/*
 * Drives a device update as strict request and reply pairs over IUsbMessaging: each Request call
 * is followed by awaiting its matching Read, so the order of calls is the protocol.
 * UpdateFirmwareAsync parses the KBF file, opens a system update, hands each matching image to
 * UpdateDeviceAsync, then closes the session and records the licence. After the system start, a
 * failure or cancellation still sends the stop request, and the listener ends on Done, Cancelled
 * or Failed. The cancellation source is replaced on each call, so CancelUpdate acts on the latest
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Kbf;
using Synovia.Core.Storage;
using Synovia.Core.USB;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Updates devices over the USB accessory link: system update start; for each device the
    /// update start, the image in chunks, finalize and status polling; system update stop. The
    /// images are the update's KBF firmware records of each device's type.
    /// </summary>
    public class CeciliaFirmwareUpdater : ICeciliaFirmwareUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger<CeciliaFirmwareUpdater>();
        /// <summary>
        /// Wait between device status polls; the wait takes the token, so a cancel also ends a poll
        /// that is waiting.
        /// </summary>
        private static readonly TimeSpan StatusPollDelay = TimeSpan.FromMilliseconds(200);

        private readonly IUsbMessaging usbMessaging;
        private readonly IKbfParser kbfParser;
        private readonly IInstalledLicensesStorage installedLicensesStorage;
        /// <summary>
        /// Null until the first UpdateFirmwareAsync call, hence the null-conditional in
        /// CancelUpdate.
        /// </summary>
        private CancellationTokenSource cancellation;

        public CeciliaFirmwareUpdater(IUsbMessaging usbMessaging, IKbfParser kbfParser, IInstalledLicensesStorage installedLicensesStorage)
        {
            this.usbMessaging = usbMessaging;
            this.kbfParser = kbfParser;
            this.installedLicensesStorage = installedLicensesStorage;
        }

        public bool UpdateOngoing { get; private set; }

        /// <summary>
        /// Set only after a fully successful run and cleared only by ClearUpdateDone, so a later
        /// failed or cancelled run leaves it true.
        /// </summary>
        public bool UpdateDone { get; private set; }

        public void ClearUpdateDone()
        {
            UpdateDone = false;
        }

        public void CancelUpdate()
        {
            cancellation?.Cancel();
        }

        public async Task UpdateFirmwareAsync(IFirmwareUpdate update, IFirmwareUpdateProgressListener listener, IEnumerable<string> deviceIds)
        {
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            UpdateOngoing = true;
            // Records whether the machine accepted the session, so the catch blocks send a stop
            // only when there is a session to stop.
            bool systemUpdateStarted = false;
            try
            {
                List<IKbfFirmware> images;
                using (var data = update.Data)
                {
                    // ToList forces parsing while the update's stream is still open; the using
                    // block disposes the stream right after.
                    images = kbfParser.ParseUpdateFile(data, update.FileName).ToList();
                }
                listener.Report(FirmwareUpdateState.Initializing);
                usbMessaging.RequestSystemUpdateStart();
                // A refusal throws here, before systemUpdateStarted is set, so no stop request
                // follows.
                if (!(await usbMessaging.ReadSystemUpdateStartResponse().ConfigureAwait(false)).IsUpdateAllowed)
                {
                    throw new InvalidOperationException("The machine does not allow an update");
                }
                systemUpdateStarted = true;
                listener.Report(FirmwareUpdateState.Updating);
                foreach (string id in deviceIds)
                {
                    // The node number is the last dot-separated part of the id, e.g. "1.12" gives
                    // 12; a last part that is not a number throws and the run ends as Failed.
                    ushort node = ushort.Parse(id.Split('.').Last());
                    // Only images whose device type equals the node are sent: a device with no
                    // matching image is skipped without a report, and one with several images is
                    // updated once per image, in file order.
                    foreach (var image in images.Where(i => (ushort) i.DeviceType == node))
                    {
                        token.ThrowIfCancellationRequested();
                        await UpdateDeviceAsync(id, node, image, listener, token).ConfigureAwait(false);
                    }
                }
                // The stop comes before the licence is marked and UpdateDone is set, so an
                // exception from the stop lands in a catch and the run is not reported Done.
                await StopSystemUpdateAsync().ConfigureAwait(false);
                installedLicensesStorage.MarkLicenseInstalled(update.InstallLicense.Uuid);
                UpdateDone = true;
                listener.Report(FirmwareUpdateState.Done, 1.0);
            }
            catch (OperationCanceledException)
            {
                // Task.Delay's cancellation exception derives from OperationCanceledException, so
                // a cancel during status polling also ends here.
                Log.Info("Firmware update cancelled");
                await StopIfStartedAsync(systemUpdateStarted).ConfigureAwait(false);
                listener.Report(FirmwareUpdateState.Cancelled);
            }
            catch (Exception exception)
            {
                // Any other exception, such as a refusal thrown in UpdateDeviceAsync or a parse
                // error, is reported with its message as the failure reason.
                Log.Warn($"Firmware update failed: {exception.Message}");
                await StopIfStartedAsync(systemUpdateStarted).ConfigureAwait(false);
                listener.Report(FirmwareUpdateState.Failed, 0, exception.Message);
            }
            finally
            {
                UpdateOngoing = false;
            }
        }

        /// <summary>
        /// Sends one image to one device: announce its length and checksum, send it in chunks, ask
        /// for finalisation, then poll until the device reports done or failed. Each refusal
        /// reports UpdateFailed for the device before throwing, so the listener sees which device
        /// stopped the run.
        /// </summary>
        private async Task UpdateDeviceAsync(string id, ushort node, IKbfFirmware image, IFirmwareUpdateProgressListener listener,
            CancellationToken token)
        {
            byte[] firmware = image.Firmware;
            usbMessaging.RequestDeviceUpdateStart(node, UpdateTypeOf(image), (ulong) firmware.Length,
                DeviceUpdateStartRequest.CountUpdateCheckSum(firmware));
            var start = await usbMessaging.ReadDeviceUpdateStartResponse().ConfigureAwait(false);
            if (!start.IsUpdateAllowed)
            {
                listener.ReportDevice(id, UpdateTargetStatus.UpdateFailed, 0);
                throw new InvalidOperationException($"Device {id} does not allow an update");
            }
            listener.ReportDevice(id, UpdateTargetStatus.Activated, 0);
            // The chunk size is the one the device returned in its start reply. With a 1000-byte
            // image and 256-byte chunks, chunks 0 to 3 start at 0, 256, 512 and 768, and Take
            // gives the last one 232 bytes.
            int chunkLength = start.MaxMessageDataLength;
            for (int offset = 0, chunk = 0; offset < firmware.Length; offset += chunkLength, chunk++)
            {
                token.ThrowIfCancellationRequested();
                // The chunk counter goes out as a ushort, and the device must confirm each chunk
                // before the next one is sent.
                usbMessaging.RequestDataWrite((ushort) chunk, firmware.Skip(offset).Take(chunkLength).ToArray());
                if (!(await usbMessaging.ReadWriteDataResponse().ConfigureAwait(false)).ReceivedDataWasHandled)
                {
                    listener.ReportDevice(id, UpdateTargetStatus.UpdateFailed, 0);
                    throw new InvalidOperationException($"Device {id} refused data at {offset}");
                }
                // Progress is counted after a chunk is accepted: for 1000 bytes in 256-byte chunks
                // the first gives 25, and the last gives 1024 * 100 / 1000 = 102, which Math.Min
                // caps to 100.
                listener.ReportDevice(id, UpdateTargetStatus.UnderUpdate, Math.Min(100, (offset + chunkLength) * 100 / firmware.Length));
            }
            listener.ReportDevice(id, UpdateTargetStatus.ImageTransmitted, 100);
            usbMessaging.RequestDeviceUpdateFinalize();
            if (!(await usbMessaging.ReadDeviceUpdateFinalizeResponse().ConfigureAwait(false)).UpdateFinalizationStarted)
            {
                listener.ReportDevice(id, UpdateTargetStatus.UpdateFailed, 0);
                throw new InvalidOperationException($"Device {id} did not finalize the update");
            }
            // Polls until the device reports failed or done; a null status reply counts as no news
            // and is polled again after the delay.
            while (true)
            {
                usbMessaging.RequestDeviceUpdateStatus();
                var status = await usbMessaging.ReadDeviceUpdateStatusResponse().ConfigureAwait(false);
                if (status?.HasFailed == true)
                {
                    listener.ReportDevice(id, UpdateTargetStatus.UpdateFailed, 0);
                    throw new InvalidOperationException($"Update of {id} failed: {status.GetErrorMessage()}");
                }
                if (status?.IsDone == true)
                {
                    listener.ReportDevice(id, UpdateTargetStatus.UpdateReady, 100);
                    return;
                }
                if (status != null)
                {
                    listener.ReportDevice(id, UpdateTargetStatus.ImageUpdated, status.ProgressPercentage);
                }
                await Task.Delay(StatusPollDelay, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Graphics memory takes graphics, SPI flash the file package, internal flash firmware.
        /// </summary>
        private static UpdateType UpdateTypeOf(IKbfFirmware image)
        {
            // Any memory type other than the two named ones is sent as FIRMWARE.
            return image.MemoryType == MemoryType.GraphicsMemory ? UpdateType.GRAPHICS
                : image.MemoryType == MemoryType.SpiFlash ? UpdateType.FILEPACK
                : UpdateType.FIRMWARE;
        }

        /// <summary>
        /// Called only from the catch blocks, so a session that never started is not stopped.
        /// </summary>
        private async Task StopIfStartedAsync(bool systemUpdateStarted)
        {
            if (systemUpdateStarted)
            {
                await StopSystemUpdateAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The stop reply is awaited so the next request does not overlap it, but its content is
        /// not checked.
        /// </summary>
        private async Task StopSystemUpdateAsync()
        {
            usbMessaging.RequestSystemUpdateStop();
            await usbMessaging.ReadSystemUpdateStopResponse().ConfigureAwait(false);
        }
    }
}
