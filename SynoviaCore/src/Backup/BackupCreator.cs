/*
 * Takes a backup from the connected host over HTTP in three steps and returns it as a BackupData
 * object. CreateBackup reads the host address once. Inside one taskFactory.Run call it then asks
 * the host to start a backup, polls its state until the reported percent reaches 100, waits
 * briefly and downloads the result as JSON. Progress goes to the listener as InProgress
 * percentages, then Completed at 100. The private helpers log and rethrow every error, so any
 * failure lands in CreateBackup's catch, which reports Error and returns null.
 */
using System;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Http;
using Synovia.Core.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.MaintenanceTool.ViewModels;
using System.Threading.Tasks;
using System.Threading;

namespace Synovia.Core.Backup
{
    public class BackupCreator : IBackupCreator
    {
        private static readonly ILog Log = LogManager.GetLogger<BackupCreator>();
        private readonly IHttpOperations httpOperations;
        private readonly ITaskFactory taskFactory;
        private readonly IHostAddress hostAddress;
        private const string Start = "/backup?take";
        private const string State = "/backup?take&state";
        private const string Download = "/backup?take&download";
        
        public BackupCreator(ITaskFactory taskFactory, IHostAddress hostAddress, IHttpOperations httpOperations)
        {
            this.taskFactory = taskFactory;
            this.hostAddress = hostAddress;
            this.httpOperations = httpOperations;
        }

        public async Task<BackupData> CreateBackup(IBackupProgressListener listener)
        {
            // Read once, so every request in this backup goes to the same host even if HostAddress
            // changes in the meantime.
            string baseUrl = hostAddress.HostAddress;
            // Stays null unless the download step finishes, so null is what callers get on any
            // failure.
            BackupData backup = null;

            try
            {
                await taskFactory.Run(async () =>
                {
                    await StartBackupTask(baseUrl);
                    await WaitBackupStateReady(baseUrl , listener);

                    // Wait before making download request to let ressources free up
                    await Task.Delay(800);
                    backup = await GetDownloadFromMachineTask(baseUrl);
                    listener.Report(BackupState.Completed, 100);
                });
            }
            catch (Exception ex)
            {
                // Exceptions stop here and are not rethrown: callers see a failure only as the
                // Error report and a null result.
                Log.Debug("Caught an error: " + ex);
                listener.Report(BackupState.Error, 0);
            }

            return backup;
        }

        private async Task<BackupData> GetDownloadFromMachineTask(string url)
        {
            try
            {
                // No cancellation token is passed here, unlike the state polls, so the download
                // has no timeout of its own.
                var file = await httpOperations.DownloadStringAsync(url + Download, CancellationToken.None);
                Log.Debug("File download complete!");

                Log.Debug("Trying to parse downloaded data...");
                BackupData backupData = JsonConvert.DeserializeObject<BackupData>(file);
                Log.Debug("... file parse complete!");

                return backupData;
            }
            catch (Exception ex)
            {
                Log.Debug("Encountered an error: " + ex);
                throw;
            }
        }

        private async Task StartBackupTask(string url)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<JsonData>(await httpOperations.DownloadStringAsync(url + Start, CancellationToken.None));

                // The start counts as accepted only when Result is exactly this text; any other
                // text, or a response without Result, ends in an exception that is logged and
                // rethrown.
                if (!data.Result.Equals("Started to take backup"))
                {
                    throw new Exception("Backup start failed!");
                }
            }
            catch(Exception ex)
            {
                Log.Debug("Encountered an error: " + ex);
                throw;
            }
        }

        private async Task WaitBackupStateReady(string url, IBackupProgressListener listener)
        {
            try {
                JsonData jData;
                // Polls back to back with no pause until percent reaches 100; each value,
                // including the final 100, is reported as InProgress before CreateBackup sends
                // Completed.
                do
                {
                    // Each poll gets its own token that cancels that single request after 5
                    // seconds; the next iteration starts with a fresh one.
                    CancellationTokenSource source = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    CancellationToken token = source.Token;
                    jData = JsonConvert.DeserializeObject<JsonData>(await httpOperations.DownloadStringAsync(url + State , token));
                    Log.Debug("Current progress: " + jData.Data.percent);
                    listener.Report(BackupState.InProgress , jData.Data.percent);
                } while (jData.Data.percent < 100);

                Log.Debug("Backup ready to download!");
            }
            catch(Exception ex)
            {
                Log.Debug("Encountered an error: " + ex);
                throw;
            }
            
        }

        /// <summary>
        /// Shape of the start and state responses: Result holds the status text and Data the
        /// progress fields.
        /// </summary>
        private class JsonData
        {
            public Data Data { get; set; }
            public string Result { get; set; }
        }

        /// <summary>
        /// Progress fields of a state response; only percent is read here.
        /// </summary>
        private class Data
        {
            public string error;
            public int percent;
            public int progress;
            public string state;
            public int total;
        }
    }
}
