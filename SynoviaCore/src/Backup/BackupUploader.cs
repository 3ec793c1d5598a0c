/*
 * Restores a backup on the connected machine over HTTP. UploadBackup serializes the backup data to
 * JSON, posts it to the restore endpoint and then polls the state endpoint until the machine
 * reports that it has finished. The listener first receives InProgress with the machine's
 * percentage, then Ready, then Completed at 100. Any exception along the way is logged, reported
 * as Error with 0 and turned into a false result rather than propagating. Both helper tasks log
 * and rethrow, so every failure reaches that one catch.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using Synovia.MaintenanceTool.ViewModels;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Http;
using Synovia.Core.Tasks;

namespace Synovia.Core.Backup
{
    public class BackupUploader : IBackupUploader
    {
        private static readonly ILog Log = LogManager.GetLogger<BackupUploader>();
        private readonly IHttpOperations httpOperations;
        private readonly ITaskFactory taskFactory;
        private readonly IHostAddress hostAddress;

        /// <summary>
        /// Query paths appended to the host address; the state path is the restore path with a
        /// state flag added.
        /// </summary>
        private const string Restore = "/backup?restore";
        private const string State = "/backup?restore&state";


        public BackupUploader(ITaskFactory taskFactory, IHostAddress hostAddress, IHttpOperations httpOperations)
        {
            this.taskFactory = taskFactory;
            this.hostAddress = hostAddress;
            this.httpOperations = httpOperations;

        }

        public async Task<bool> UploadBackup(IBackupProgressListener listener, BackupData backup)
        {
            // Stays false unless the upload and all of the polling finish without throwing.
            bool didSucceed = false;
            try
            {
                await taskFactory.Run(async () =>
                {
                    // The upload is awaited first, so polling starts only after the upload reply
                    // has been checked for errors.
                    await StartUploadTask(hostAddress.HostAddress, backup);
                    await GetRestoreStateTask(hostAddress.HostAddress, listener);
                    didSucceed = true;
                    listener.Report(BackupState.Completed, 100);
                });

            }
            catch (Exception e)
            {
                Log.Error("Caught an error: " + e);
                listener.Report(BackupState.Error, 0);
            }
            return didSucceed;
        }

        private async Task StartUploadTask(string url, BackupData backupData)
        {
            try
            {
                Log.Debug("Attempting upload of JSON.");
                var data = JsonConvert.SerializeObject(backupData);
                var uploadResult = await httpOperations.UploadBackupAsync(url + Restore, data, CancellationToken.None);
                // The machine signals failure inside the response body, so any occurrence of ERROR
                // in it fails the upload.
                if (uploadResult.Contains("ERROR"))
                {
                    throw new HttpException("Machine encountered an error: " + uploadResult);
                }
            }
            catch (Exception e)
            {
                Log.Error("Encountered an error: " + e);
                throw;
            }
        }

        /// <summary>
        /// Polling has two phases. The first reports the machine's percentage every 100 ms until it
        /// reaches exactly 100, and then reports Ready. The second polls every 700 ms until the
        /// state contains "FINISHED". Both stop with an exception when "ERROR" is reported.
        /// </summary>
        private async Task GetRestoreStateTask(string url, IBackupProgressListener listener)
        {
            try
            {
                InfoData json;

                do
                {
                    json = await GetStateFromMachine(url);
                    Log.Debug("Current progress: " + json.Data.percent + "% and state: " + json.Data.state);
                    // The whole deserialized reply is serialized again and searched, so ERROR in
                    // the result, the error field or the state all count as a failure.
                    if (JsonConvert.SerializeObject(json).Contains("ERROR"))
                    {
                        throw new Exception("Error detected during state check! " + json.Result);
                    }
                    listener.Report(BackupState.InProgress, json.Data.percent);
                    await Task.Delay(100);
                } while (json.Data.percent != 100);
                
                listener.Report(BackupState.Ready, 100);

                // Starts from the last reply of the first loop, so if that state already contains
                // FINISHED this loop is skipped.
                while (!json.Data.state.Contains("FINISHED"))
                {
                    json = await GetStateFromMachine(url);
                    Log.Debug("Current state :" + json.Data.state);
                    if (JsonConvert.SerializeObject(json).Contains("ERROR"))
                    {
                        throw new Exception("Error detected during state check! " + json.Result);
                    }
                    await Task.Delay(700);
                }
                Log.Debug("Backup restore complete");
            }
            catch(Exception e)
            {
                Log.Error("Encountered an error: "+ e);
                throw;
            }
        }

        private async Task<InfoData> GetStateFromMachine(string url)
        {
            // Each poll gets its own five-second timeout, so a machine that stops answering ends
            // the restore with an exception.
            return JsonConvert.DeserializeObject<InfoData>(await httpOperations.DownloadStringAsync(url + State, 
                new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token));
        }

        class InfoData
        {
            public Info Data { get; set; }
            public String Result { get; set; }
        }

        class Info
        {
            public String error;
            public int percent;
            public String state;
        }

    }
}
