/*
 * Starts firmware package downloads through Android's DownloadManager and follows them to
 * completion. StartPackageDownload either enqueues a new request into the item's download folder
 * or reuses the id the item already holds. It then hands that id to a background task that polls
 * the system download table once a second, reports fractional progress to the item and sets its
 * DownloadState to Finished or Failed. CancelDownload removes the download; the poll loop then
 * finds no row and marks the item Failed. DownloadSuccessful is a one-shot status check by id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Util;
using Common.Logging;
using Synovia.Core.Downloader;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;

namespace Synovia.Core.BackgroundDownloader
{
    public class BackgroundDownloader : IBackgroundDownloader
    {
        private static readonly ILog Log = LogManager.GetLogger<BackgroundDownloader>();
        private readonly ITaskFactory taskFactory;
        private readonly IFileWriter fileWriter;
        private readonly IContextProvider contextProvider;
        private long latestDownloadId;

        /// <summary>
        /// Looked up from the provider's context on every access rather than cached, so it always
        /// uses whatever context the provider currently returns.
        /// </summary>
        private Android.App.DownloadManager DownloadManager
        {
            get
            {
                return contextProvider.Context.GetSystemService(Context.DownloadService) as Android.App.DownloadManager;
            }
        }

        public BackgroundDownloader(ITaskFactory taskFactory, IContextProvider contextProvider, IFileWriter fileWriter)
        {
            this.taskFactory = taskFactory;
            this.contextProvider = contextProvider;
            this.fileWriter = fileWriter;
            var filter = new IntentFilter();
            filter.AddAction(DownloadManager.ActionDownloadComplete);
            filter.AddAction(DownloadManager.ColumnBytesSoFar);
        }

        /// <summary>
        /// Returns true when a new download is enqueued, or when the item already has a
        /// DownloadId and polling resumes for that id; downloadId is the id polled.
        /// </summary>
        public bool StartPackageDownload(IDownloadItem downloadItem, string cookieHeader, out long downloadId)
        {
            var started = false;
            downloadId = -1;
            Log.Debug("Start downloading package");
            try
            {
                long id;
                // -1 marks an item with no download yet. Any other value is an existing
                // DownloadManager id, whose polling is resumed without enqueuing a second request.
                if (downloadItem.DownloadId == -1)
                {
                    var uri = Android.Net.Uri.Parse(downloadItem.PackageUrl);
                    var request = new DownloadManager.Request(uri);
                    // Creates the folder, or does nothing if it already exists, so the release
                    // notes file and the download destination both have a parent directory.
                    Directory.CreateDirectory(downloadItem.PackageDownloadPath);
                    if (!string.IsNullOrEmpty(downloadItem.ReleaseNotes))
                    {
                        fileWriter.CreateTextFile(downloadItem.ReleaseNotes,
                                                  downloadItem.Name + "-release_notes.txt",
                                                  downloadItem.PackageDownloadPath);
                    }
                    // This is a substring test on the whole path: "/fw/v2.kbf" gives firmware.kbf,
                    // while "/fw/v2.bin" gives firmware.zip.
                    string fileType = uri.Path.Contains(".kbf") ? "firmware.kbf" : "firmware.zip";
                    var destination = Android.Net.Uri.FromFile(new Java.IO.File(Path.Combine(downloadItem.PackageDownloadPath, fileType)));
                    request.SetDestinationUri(destination);
                    request.SetNotificationVisibility(DownloadVisibility.Hidden);
                    request.AddRequestHeader("Cookie", cookieHeader);

                    // Credentials embedded in the URL as user:password are sent as HTTP Basic
                    // auth. NoWrap keeps line breaks out of the Base64 text, since they would
                    // corrupt the header value.
                    if (uri.UserInfo != null)
                    {
                        string basicAuth = "Basic " +
                                           Base64.EncodeToString(
                                               System.Text.Encoding.ASCII.GetBytes(uri.UserInfo),
                                               Base64Flags.NoWrap);
                        request.AddRequestHeader("Authorization", basicAuth);
                    }

                    // Enqueue returns the system id that polling, cancelling and status checks all
                    // use.
                    downloadId = DownloadManager.Enqueue(request);
                    latestDownloadId = downloadId;
                    started = true;
                    Log.Debug(string.Format("Download started with id {0}", downloadId));

                    id = downloadId;
                }
                else
                {
                    id = downloadId = downloadItem.DownloadId;
                    started = true;
                }
                // Polling starts in the background for both new and resumed downloads, and this
                // method returns without waiting for it.
                taskFactory.StartNew(async () =>
                    {
                        await ReportProgress(id, downloadItem);
                    });
            }
            catch (Exception ex)
            {
                // Any failure is only logged. If it happens before Enqueue, the method returns
                // false with downloadId still -1; a failure after Enqueue leaves started true.
                Log.Warn("Failed to start package download: " + ex.Message);

            }
            return started;
        }

        public void CancelDownload(long downloadId)
        {
            Log.Debug(string.Format("Canceling download: {0}", downloadId));
            DownloadManager.Remove(downloadId);
        }

        /// <summary>
        /// Polls once per second until DownloadManager reports Successful or Failed, or no longer
        /// has the download, then sets the item's state. The loop has no other exit.
        /// </summary>
        private async Task ReportProgress(long downloadId, IDownloadItem downloadItem)
        {
            var downloading = true;
            while (downloading)
            {
                // The delay comes first, so the first status is read one second after start.
                // ConfigureAwait(false) lets the later iterations and the item updates run off the
                // caller's context.
                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                var query = new DownloadManager.Query();
                query.SetFilterById(downloadId);
                var cursor = DownloadManager.InvokeQuery(query);
                try
                {
                    // A removed (cancelled) download has no row left: the item ends as Failed.
                    if (!cursor.MoveToFirst())
                    {
                        Log.Debug(string.Format("Download with id {0} no longer exists", downloadId));
                        downloadItem.DownloadState = DownloadState.Failed;
                        break;
                    }
                    var bytesDownloaded = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnBytesSoFar));
                    var bytesTotal = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnTotalSize));
                    var status = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnStatus));
                    var reason = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnReason));

                    Log.Debug(string.Format(
                        "Download Id: {0}, status: {1}, reason: {2}, progress {3} / {4}", downloadId,
                        (DownloadStatus) status, reason, bytesDownloaded, bytesTotal));
                    // Statuses other than Successful or Failed, such as pending, running or
                    // paused, leave downloading true, so the loop polls again.
                    if ((DownloadStatus)status == DownloadStatus.Successful)
                    {
                        Log.Debug(string.Format("Download with id {0} finished", downloadId));
                        downloadItem.DownloadState = DownloadState.Finished;
                        downloading = false;
                    }
                    else if ((DownloadStatus) status == DownloadStatus.Failed)
                    {
                        Log.Debug(string.Format("Download with id {0} failed, reason: {1}", downloadId, reason));
                        downloadItem.DownloadState = DownloadState.Failed;
                        downloading = false;
                    }
                    // Runs for every row read, including the final one: 512 of 2048 bytes reports
                    // 0.25. The missing-row path breaks before this line, so it reports no
                    // progress.
                    downloadItem.Report(bytesDownloaded/(double) bytesTotal);
                }
                finally
                {
                    // Closes the cursor on every pass, including the break and any exception.
                    cursor.Close();
                }
            }
        }

        public bool DownloadSuccessful(long downloadId)
        {
            try
            {
                var query = new DownloadManager.Query();
                query.SetFilterById(downloadId);
                var cursor = DownloadManager.InvokeQuery(query);
                try
                {
                    // If there is no row for the id, reading the column throws and the outer catch
                    // turns that into false.
                    cursor.MoveToFirst();
                    var status = cursor.GetInt(cursor.GetColumnIndex(DownloadManager.ColumnStatus));
                    return (DownloadStatus) status == DownloadStatus.Successful;
                }
                finally
                {
                    cursor.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Download successful query failed (" + ex.Message + "): return false");
                return false;
            }
        }
    }
}
