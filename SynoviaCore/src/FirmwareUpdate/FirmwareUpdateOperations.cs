/*
 * Wraps each /update step as one HTTP call and passes the reply text to the response parser, which
 * throws when the machine's answer is not the expected one. The caller sets the order;
 * X8FirmwareUpdater runs upload, init with the same timestamp, activate, start, state polling,
 * validation and reboot. Only the reboot step touches the connection, and it reports its outcome
 * through the two events, not by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Http;
using Synovia.Core.ResponseParser;

namespace Synovia.Core.FirmwareUpdate
{
    /// <summary>
    /// The update steps as calls to the machine's /update endpoint: POST the package, then
    /// ?init=&lt;timestamp&gt;, ?activate=&lt;device id&gt;, ?start, ?state, ?reboot.
    /// </summary>
    public class FirmwareUpdateOperations : IFirmwareUpdateOperations
    {
        private static readonly ILog Log = LogManager.GetLogger<FirmwareUpdateOperations>();

        private readonly IHttpOperations httpOperations;
        private readonly IHostAddress hostAddress;
        private readonly IFirmwareUpdateResponseParser parser;
        private readonly IConnectivity connectivity;

        public FirmwareUpdateOperations(IHttpOperations httpOperations, IHostAddress hostAddress,
            IFirmwareUpdateResponseParser parser, IConnectivity connectivity)
        {
            this.httpOperations = httpOperations;
            this.hostAddress = hostAddress;
            this.parser = parser;
            this.connectivity = connectivity;
        }

        /// <summary>
        /// Raised only after a reboot whose reconnect succeeded.
        /// </summary>
        public event EventHandler<EventArgs> FirmwareUpdateFinished;
        /// <summary>
        /// Raised in place of an exception when the reconnect fails.
        /// </summary>
        public event EventHandler<ConnectionFailedEventArgs> ReconnectingFailed;

        /// <summary>
        /// Read on each call, so a changed host address applies to the next request.
        /// </summary>
        private string UpdateUrl => hostAddress.HostAddress + "/update";

        public async Task UploadFirmwareAsync(IFirmwareUpdate update, int timestamp, CancellationToken cancellationToken, IProgress<double> progress)
        {
            // The update's stream is disposed once the upload reply has been checked.
            using (var data = update.Data)
            {
                parser.ValidateUploadResult(await httpOperations.UploadFirmwareAsync(UpdateUrl, timestamp, update.FileName, data,
                    cancellationToken, progress).ConfigureAwait(false));
            }
        }

        public async Task InitializeUpdateAsync(int timestamp)
        {
            // The reply must repeat the same timestamp, e.g. init=12345 expects "Update
            // initialized: 12345".
            parser.ValidateInitializationResult(await Get("?init=" + timestamp).ConfigureAwait(false), timestamp);
        }

        public async Task ActivateUpdateAsync(IEnumerable<string> deviceIds)
        {
            // One request per device, in order; the first refused id throws and later ids are not
            // activated. Escaping keeps characters such as dots or slashes intact in the query.
            foreach (string id in deviceIds)
            {
                parser.ValidateActivationResult(await Get("?activate=" + Uri.EscapeDataString(id)).ConfigureAwait(false), id);
            }
        }

        public async Task StartUpdateAsync()
        {
            parser.ValidateStartUpdateResult(await Get("?start").ConfigureAwait(false));
        }

        /// <summary>
        /// Every target must be verified by the machine.
        /// </summary>
        public async Task ValidateUpdateAsync(IEnumerable<string> deviceIds)
        {
            var targets = parser.ParseUpdateTargets(await Get("?state").ConfigureAwait(false)).ToList();
            foreach (string id in deviceIds)
            {
                var target = targets.FirstOrDefault(t => t.Id == id);
                // A device absent from the state reply gives a null target, which also fails the
                // check and is named "missing".
                if (target?.Status != UpdateTargetStatus.UpdateVerified)
                {
                    throw new ResponseParserException($"Update of {id} ended as {target?.Status.ToString() ?? "missing"}", null);
                }
            }
        }

        /// <summary>
        /// The machine reboots into the new firmware and the connection is made again.
        /// </summary>
        public async Task RebootTargetAsync(string connectivityDeviceUpdateVersion = null)
        {
            // The reboot reply is not parsed; Get requires a success status, so only an HTTP error
            // or transport failure stops here.
            await Get("?reboot").ConfigureAwait(false);
            if (!await connectivity.ReconnectAsync(connectivityDeviceUpdateVersion).ConfigureAwait(false))
            {
                Log.Warn("Reconnecting after the update failed");
                ReconnectingFailed?.Invoke(this, new ConnectionFailedEventArgs(connectivityDeviceUpdateVersion ?? string.Empty));
                return;
            }
            FirmwareUpdateFinished?.Invoke(this, EventArgs.Empty);
        }

        public async Task<bool> IsBusyAsync()
        {
            return parser.ParseBusyStatus(await Get("?state").ConfigureAwait(false));
        }

        public async Task ReportProgress(IFirmwareUpdateProgressListener progressListener)
        {
            foreach (var target in parser.ParseUpdateTargets(await Get("?state").ConfigureAwait(false)))
            {
                progressListener.ReportDevice(target.Id, target.Status, target.Progress);
            }
        }

        /// <summary>
        /// Every step runs without a cancellation token and requires a success status, so a
        /// non-success answer becomes HttpException before the parser sees it.
        /// </summary>
        private Task<string> Get(string query)
        {
            return httpOperations.DownloadStringAsync(UpdateUrl + query, CancellationToken.None, null, true);
        }
    }
}
