/*
 * Keeps a snapshot of the device's active errors by polling an HTTP endpoint every five seconds
 * while the connection is up. Each poll parses the downloaded text into errors and raises
 * ActiveErrorsChanged. StartPolling creates a cancellation source and launches PollingTask on the
 * task factory; StopPolling cancels and disposes it, which ends the loop after the current wait.
 * Readers get a copy of the list taken under activeErrorsLock, and the poll and connection-change
 * handlers clear and refill it under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.ErrorLog;
using Synovia.Core.Connectivity;
using Synovia.Core.Tasks;
using Synovia.Core.Http;
using Synovia.Core.USB;
using Synovia.Core.Storage;

namespace Synovia.Core.ErrorLog
{
    public class ActiveErrorMonitor : IActiveErrorMonitor
    {
        private static readonly ILog Log = LogManager.GetLogger<ActiveErrorMonitor>();
        private static readonly TimeSpan ActiveErrorsPollInterval = TimeSpan.FromSeconds(5);

        public event EventHandler<EventArgs> ActiveErrorsChanged;

        private readonly IConnectivity connectivity;
        private readonly ITaskFactory taskFactory;
        private readonly IHostAddress hostAddress;
        private readonly IErrorLogParser errorLogParser;
        private readonly IHttpOperations httpOperations;

        private CancellationTokenSource cts;
        private CancellationToken ct;

        private ConnectionState previousConnectionState;

        private string ActiveErrorsUrl => hostAddress.HostAddress + "/devices?errorlog=active";

        private readonly object activeErrorsLock = new object();
        private readonly List<IError> activeErrors = new List<IError>();

        private readonly object ctsLock = new object();

        public ActiveErrorMonitor(IConnectivity connectivity, ITaskFactory taskFactory, IHostAddress hostAddress,
            IErrorLogParser errorLogParser, IHttpOperations httpOperations)
        {
            this.connectivity = connectivity;
            this.taskFactory = taskFactory;
            this.hostAddress = hostAddress;
            this.errorLogParser = errorLogParser;
            this.httpOperations = httpOperations;

            // Every connection state change, in either direction, empties the list and notifies
            // listeners, so errors from a previous link are dropped before the next poll refills
            // them.
            connectivity.ConnectionStateChanged += (s, e) => { ClearActiveErrors(); };
        }

        /// <summary>
        /// Clears active errors and initiates ActiveErrorsChanged event.
        /// </summary>
        private void ClearActiveErrors()
        {
            lock (activeErrorsLock)
            {
                activeErrors.Clear();
            }
            ActiveErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public IList<IError> ActiveErrors
        {
            get
            {
                lock (activeErrorsLock)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while the
                    // polling task clears and refills the original.
                    return activeErrors.ToList();
                }
            }
        }

        public void StartPolling()
        {
            Log.Debug("Start polling active errors");

            lock (ctsLock)
            {
                // A new source is made for each start, and its token is handed to the task, so the
                // loop reacts only to this start's cancellation.
                cts = new CancellationTokenSource();
            }
            ct = cts.Token;
            taskFactory.StartNew(async () => await PollingTask(ct).RethrowExceptions().ConfigureAwait(false));
        }

        public void StopPolling()
        {
            Log.Debug("Polling stop requested");
            
            lock (ctsLock)
            {
                // Cancel comes before Dispose so the running loop sees the request; setting the
                // field to null makes a repeated StopPolling do nothing through the
                // null-conditional calls.
                cts?.Cancel();
                cts?.Dispose();
                cts = null;
            }
        }

        private async Task PollingTask(CancellationToken cancellationToken)
        {
            // Checked once at start: while the USB accessory link (which carries no HTTP) is up the
            // loop never runs and polling must be started again.
            if (connectivity.UsbState == UsbState.Connected)
            {
                return;
            }
            
            cancellationToken.ThrowIfCancellationRequested();

            // Cancellation is checked only here, and Task.Delay gets no token, so after
            // StopPolling the loop exits once the current five-second wait completes.
            while (!cancellationToken.IsCancellationRequested)
            {
                await PollActiveErrors().ConfigureAwait(false);
                await Task.Delay(ActiveErrorsPollInterval).ConfigureAwait(false);
            }

            Log.Debug("Polling task was succesfully cancelled.");
        }

        private async Task PollActiveErrors()
        {
            if (connectivity.UsbState == UsbState.Connected)
            {
                return;
            }

            // Example: states Connected, Connected, Disconnected, Disconnected across four polls;
            // the first two refresh and raise the event, the third sees the previous Connected and
            // clears once, and the fourth does nothing.
            var currentConnectionState = connectivity.ConnectionState;
            if (currentConnectionState == ConnectionState.Connected)
            {
                await UpdateActiveErrors().RethrowExceptions().ConfigureAwait(false);
                ActiveErrorsChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (previousConnectionState == ConnectionState.Connected)
            {
                lock (activeErrorsLock)
                {
                    activeErrors.Clear();
                }
                ActiveErrorsChanged?.Invoke(this, EventArgs.Empty);
            }

            // Remembered so the clear-on-drop branch fires only on the first poll after leaving
            // Connected.
            previousConnectionState = currentConnectionState;
        }

        private async Task UpdateActiveErrors()
        {
            // The list is cleared before the download, so readers see it empty during the request,
            // and it stays empty if the download fails or returns nothing.
            lock (activeErrorsLock)
            {
                activeErrors.Clear();
            }

            var errorLog = await ReadErrorLogFileAsync().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(errorLog))
            {
                try
                {
                    lock (activeErrorsLock)
                    {
                        activeErrors.AddRange(errorLogParser.ParseActiveErrors(errorLog));
                    }
                }
                catch (Exception e)
                {
                    // A parse exception is logged and swallowed so one bad response does not end
                    // the polling loop.
                    Log.Warn("Failed to parse active errors: " + e.Message);
                }
            }
        }

        private async Task<string> ReadErrorLogFileAsync(string deviceId = null)
        {
            string response = null;

            try
            {
                // An HttpException is logged and yields null, which UpdateActiveErrors treats as
                // no errors; other exception types propagate to the poll.
                response = await httpOperations.DownloadStringAsync(ActiveErrorsUrl).ConfigureAwait(false);
            }
            catch (HttpException e)
            {
                Log.Warn("Failed to read error logs: " + e.Message);
            }

            return response;
        }
    }
}
