// Stand-in for Android.App.DownloadManager of Mono.Android: downloads for real over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;

namespace Android.App
{
    public enum DownloadVisibility
    {
        Hidden = 2
    }

    public enum DownloadStatus
    {
        Pending = 1,
        Running = 2,
        Successful = 8,
        Failed = 16
    }

    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnBytesSoFar = "bytes_so_far";
        public const string ColumnTotalSize = "total_size";
        public const string ColumnStatus = "status";
        public const string ColumnReason = "reason";

        private static readonly string[] Columns = { ColumnBytesSoFar, ColumnTotalSize, ColumnStatus, ColumnReason };
        private static readonly HttpClient Client = new HttpClient();

        internal static DownloadManager Instance { get; } = new DownloadManager();

        private readonly Dictionary<long, Download> downloads = new Dictionary<long, Download>();
        private long lastId;

        public long Enqueue(Request request)
        {
            var download = new Download { Request = request, Status = DownloadStatus.Pending, TotalSize = -1 };
            long id = Interlocked.Increment(ref lastId);
            lock (downloads)
            {
                downloads[id] = download;
            }
            // The download starts at once on the thread pool of this process, instead of in
            // Android's system download service.
            Task.Run(() => RunAsync(id, download));
            return id;
        }

        public int Remove(params long[] ids)
        {
            int removed = 0;
            foreach (long id in ids)
            {
                Download download;
                lock (downloads)
                {
                    if (!downloads.TryGetValue(id, out download))
                    {
                        continue;
                    }
                    downloads.Remove(id);
                }
                // The file of a download that has already finished is not deleted, while Android's
                // remove deletes the downloaded file, partial or complete.
                download.Cancellation.Cancel();
                removed++;
            }
            return removed;
        }

        public ICursor InvokeQuery(Query query)
        {
            lock (downloads)
            {
                var rows = query.Ids.Where(downloads.ContainsKey).Select(id => downloads[id])
                    .Select(d => new[] { (long) d.BytesSoFar, d.TotalSize, (long) d.Status, d.Reason }).ToList();
                return new Cursor(rows);
            }
        }

        private async Task RunAsync(long id, Download download)
        {
            string destination = download.Request.Destination.Path;
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Get, download.Request.Source.ToString());
                foreach (var header in download.Request.Headers)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, download.Cancellation.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        download.Reason = (int) response.StatusCode;
                        download.Status = DownloadStatus.Failed;
                        // An HTTP error ends here without the completion broadcast, which Android
                        // also sends for failed downloads.
                        return;
                    }
                    download.TotalSize = response.Content.Headers.ContentLength ?? -1;
                    download.Status = DownloadStatus.Running;
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(destination))
                    {
                        var buffer = new byte[16384];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, download.Cancellation.Token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            download.BytesSoFar += read;
                        }
                    }
                    download.TotalSize = download.BytesSoFar;
                    download.Status = DownloadStatus.Successful;
                }
            }
            catch (Exception exception) when (download.Cancellation.IsCancellationRequested)
            {
                Android.Util.Log.Debug(nameof(DownloadManager), $"Download {id} removed: {exception.Message}");
                File.Delete(destination);
                return;
            }
            catch (Exception exception)
            {
                Android.Util.Log.Warn(nameof(DownloadManager), $"Download {id} failed: {exception.Message}");
                // Reason stays 0 here, where Android sets one of its ERROR_ codes.
                download.Status = DownloadStatus.Failed;
            }
            var intent = new Intent(ActionDownloadComplete);
            intent.PutExtra(ExtraDownloadId, id);
            (Application.Context ?? new Context()).SendBroadcast(intent);
        }

        private class Download
        {
            public Request Request;
            public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();
            public volatile DownloadStatus Status;
            public int BytesSoFar;
            public long TotalSize;
            public int Reason;
        }

        private class Cursor : ICursor
        {
            private readonly List<long[]> rows;
            private int position = -1;

            public Cursor(List<long[]> rows)
            {
                this.rows = rows;
            }

            public bool MoveToFirst()
            {
                position = 0;
                return rows.Count > 0;
            }

            public int GetColumnIndex(string columnName)
            {
                return Array.IndexOf(Columns, columnName);
            }

            public int GetInt(int columnIndex)
            {
                return (int) rows[position][columnIndex];
            }

            public void Close()
            {
            }
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri)
            {
                Source = uri;
            }

            internal Android.Net.Uri Source { get; }

            internal Android.Net.Uri Destination { get; private set; }

            internal Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

            public Request SetDestinationUri(Android.Net.Uri uri)
            {
                Destination = uri;
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                // Ignored; on Android it sets whether the system notification for the download is
                // shown.
                return this;
            }

            public Request AddRequestHeader(string header, string value)
            {
                Headers[header] = value;
                return this;
            }
        }

        public class Query : Java.Lang.Object
        {
            /// <summary>
            /// With no filter set, a query matches no download here, while Android's query returns
            /// all of them.
            /// </summary>
            internal long[] Ids { get; private set; } = new long[0];

            public Query SetFilterById(params long[] ids)
            {
                Ids = ids;
                return this;
            }
        }
    }
}
