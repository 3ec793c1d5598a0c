/*
 * Collects error logs for a list of device ids, with one HTTP request per device, and returns them
 * as one list. Each response goes through the parser, and only the entry for the requested device
 * is kept. Errors already collected with the same timestamp and number are skipped. A download or
 * parse failure is logged, and that device is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Http;

namespace Synovia.Core.ErrorLog
{
    public class ErrorLogProvider : IErrorLogProvider
    {
        private static readonly ILog Log = LogManager.GetLogger<ErrorLogProvider>();
        private readonly IHttpOperations httpOperations;
        private readonly IHostAddress hostAddress;
        private readonly IErrorLogParser errorLogParser;
        private readonly IConnectivity connectivity;

        /// <summary>
        /// The device id is appended to the query, so id "A1" gives a URL ending in
        /// "/devices?errorlog&amp;id=A1".
        /// </summary>
        private string ErrorLogUrl => hostAddress.HostAddress + "/devices?errorlog&id=";

        public ErrorLogProvider(IHttpOperations httpOperations, IHostAddress hostAddress, IErrorLogParser errorLogParser,
          IConnectivity connectivity)
        {
            this.httpOperations = httpOperations;
            this.hostAddress = hostAddress;
            this.errorLogParser = errorLogParser;
            this.connectivity = connectivity;
        }

        /// <summary>
        ///     Downloads and parses error logs from connectivity device
        /// </summary>
        /// <param name="deviceIds">Error logs to be read from these device IDs</param>
        public async Task<IList<IError>> GetErrorLogAsync(IEnumerable<string> deviceIds)
        {
            IList<IError> errors = new List<IError>();
            // Logs are read only over a connected WiFi Direct link. Otherwise the result is an empty
            // list, not an error.
            if (this.connectivity.ConnectionState != ConnectionState.Connected ||
                this.connectivity.ConnectionType != ConnectionType.WifiDirect)
            {
                return errors;
            }
            // Devices are requested one after another, in the order given.
            foreach (var deviceId in deviceIds)
            {
                var errorFile = await ReadErrorLogFileAsync(deviceId).ConfigureAwait(false);
                // A failed download yields null, and it is skipped the same way as an empty
                // response.
                if (!string.IsNullOrEmpty(errorFile))
                {
                    try
                    {
                        var allErrors = this.errorLogParser.ParseErrorLog(errorFile);
                        if (allErrors.ContainsKey(deviceId))
                        {
                            // Both the dictionary key and the DeviceId of each error must match
                            // the requested id.
                            foreach (var error in allErrors[deviceId].Where(x => x.DeviceId == deviceId))
                            {
                                // The check runs across all devices collected so far. If two
                                // devices report the same number at the same timestamp, only the
                                // first error is kept.
                                if (!errors.Any(x => x.Timestamp == error.Timestamp && x.ErrorNumber == error.ErrorNumber ))
                                {
                                    errors.Add(error);
                                }
                            }
                        }
                    }
                    catch (ErrorLogException exception)
                    {
                        Log.Warn($"Failed to read error logs: {exception.Message}");
                    }
                }
            }
            return errors;
        }

        private async Task<string> ReadErrorLogFileAsync(string deviceId)
        {
            string response = null;
            try
            {
                // CancellationToken.None means this request cannot be cancelled from here.
                response = await this.httpOperations.DownloadStringAsync(this.ErrorLogUrl + deviceId, CancellationToken.None, null, true).ConfigureAwait(false);
            }
            catch (HttpException exception)
            {
                Log.Warn($"Failed to read error logs: {exception.Message}");
            }
            return response;
        }
    }
}
