/*
 * Downloads a DataStore order. The order JSON is fetched over HTTP with a cookie header and parsed
 * into feature and firmware items, and each item is wrapped in a DownloadItem that tracks its
 * downloader id, state, progress and target paths. Features are fetched one by one first.
 * Firmwares start only if every feature succeeded, and only after their licenses are fetched;
 * completion is then awaited on a semaphore that item StateChanged events release. Progress can be
 * saved as JSON in settings and resumed later for firmwares only, while OrderState and the
 * Downloads list report each run to observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using DynamicData;
using Synovia.Core;
using Synovia.Core.Downloader;
using Synovia.Core.Http;
using Synovia.Core.Storage;
using Newtonsoft.Json;

namespace Synovia.MaintenanceTool.DataStore
{
    public class DataStoreOrderDownloader : IDataStoreOrderDownloader
    {
        private static readonly ILog Log = LogManager.GetLogger<DataStoreOrderDownloader>();

        private readonly IHttpOperations httpOperations;
        private readonly IDownloader downloader;
        private readonly IDataStoreOrderParser parser;
        private readonly IFeatureStorage featureStorage;
        private readonly IFirmwareStorage firmwareStorage;
        private readonly ISettingsStorage settingsStorage;
        private readonly SavedOrderDescriptionParser savedOrderDescriptionParser = new SavedOrderDescriptionParser();

        /// <summary>
        /// Read-only view for observers. A fresh order fills it with features and firmwares, and a
        /// resume fills it with firmwares only.
        /// </summary>
        public IObservableList<IDownloadItem> Downloads => downloads.AsObservableList();
        private readonly SourceList<IDownloadItem> downloads = new SourceList<IDownloadItem>();

        /// <summary>
        /// These lists are what a save writes. DownloadFirmwares looks items up in
        /// savedFirmwareDownloads by IndexOf, so this field must be set before firmwares start.
        /// </summary>
        private IList<DownloadItem<FeatureOrderItem>> savedFeatureDownloads;
        private IList<DownloadItem<FirmwareOrderItem>> savedFirmwareDownloads;
        /// <summary>
        /// Stored with the saved state so that a resumed run sends the same cookie header.
        /// </summary>
        private string savedCookieHeader;

        public DataStoreOrderDownloader(
            IHttpOperations httpOperations,
            IDownloader downloader,
            IDataStoreOrderParser parser,
            IFeatureStorage featureStorage,
            IFirmwareStorage firmwareStorage,
            ISettingsStorage settingsStorage)
        {
            this.httpOperations = httpOperations;
            this.downloader = downloader;
            this.parser = parser;
            this.featureStorage = featureStorage;
            this.firmwareStorage = firmwareStorage;
            this.settingsStorage = settingsStorage;
        }

        public async Task DownloadOrderAsync(string orderUrl, string cookieHeader)
        {
            // Empties any earlier save and tells both storages that the previous download did not
            // succeed, before the new run begins.
            Clean();
            savedCookieHeader = cookieHeader;
            // A new source is made for each run, and CancelDownload cancels whichever source is
            // current.
            cts = new CancellationTokenSource();
            downloads.Clear();
            OrderState = OrderState.Initializing;
            // Null when the fetch or the parse threw DataStoreOrderException; in that case the run
            // ends Failed.
            OrderDescription order = await GetDataStoreOrderDescription(orderUrl, cookieHeader).ConfigureAwait(false);

            if (order != null)
            {
                List<DownloadItem<FeatureOrderItem>> featureDownloads = order.FeatureOrders
                    .Select(o => new DownloadItem<FeatureOrderItem>(o, featureStorage))
                    .ToList();

                List<DownloadItem<FirmwareOrderItem>> firmwareDownloads = order.FirmwareOrders
                    .Select(o => new DownloadItem<FirmwareOrderItem>(o, firmwareStorage))
                    .ToList();

                // Features and firmwares share one list, so ItemOnStateChanged later judges
                // completion across both kinds together.
                downloads.AddRange(featureDownloads);
                downloads.AddRange(firmwareDownloads);

                OrderState = OrderState.Downloading;

                // Firmwares are started only when every feature downloaded; a failed feature
                // leaves the firmwares unstarted.
                if (await DownloadFeatures(cookieHeader, featureDownloads, cts.Token).ConfigureAwait(false))
                {
                    // Set before DownloadFirmwares because that method looks up each item's index
                    // here. These are the same list objects, so a save taken during the firmware
                    // phase reflects live ids and states.
                    savedFeatureDownloads = featureDownloads;
                    savedFirmwareDownloads = firmwareDownloads;

                    await DownloadFirmwares(cookieHeader, firmwareDownloads, cts.Token).ConfigureAwait(false);
                }

                // All is true on an empty list, so an order with no items ends Finished.
                OrderState = downloads.Items.All(d => d.DownloadState == DownloadState.Finished) ? OrderState.Finished : OrderState.Failed;
                Log.Debug($"Downloads have finished, resulted orderstate is {OrderState}");
            }
            else
            {
                OrderState = OrderState.Failed;
            }

            // Cancellation overrides a Finished or Failed result.
            if (cts.IsCancellationRequested)
            {
                Log.Debug("DataStore order download was canceled");
                OrderState = OrderState.Canceled;
            }

            // The storages are told the outcome, and then the saved setting is emptied because a
            // run that reached this point needs no resume.
            HandleFinishedDownload(OrderState == OrderState.Finished);
            ClearSavedDownloadState();
            // Reset to null so that a CancelDownload call between runs does nothing.
            cts = null;
        }

        /// <summary>
        /// Resumes only firmwares; saved feature items are not downloaded again. Any exception is
        /// logged and swallowed, and the order ends Failed.
        /// </summary>
        public async Task DownloadSavedOrderAsync()
        {
            cts = new CancellationTokenSource();
            Log.Debug("Continue download from saved download order state.");

            try
            {
                downloads.Clear();
                OrderState = OrderState.Initializing;

                // Reads the JSON that SaveDownloadState stored, and the parser rebuilds the items
                // from it.
                var savedDownloadState = GetSavedDownloadState();
                var order = savedOrderDescriptionParser.ParseSavedOrder(savedDownloadState);

                if (order != null)
                {
                    var firmwareDownloads = order.FirmwareOrders.ToList();
                    downloads.AddRange(firmwareDownloads);
                    // This is the same list as firmwareDownloads, so the IndexOf lookups in
                    // DownloadFirmwares find each item.
                    savedFirmwareDownloads = firmwareDownloads;
                    // The saved features and cookie go into a save taken during the resume too.
                    savedFeatureDownloads = order.FeatureOrders;
                    savedCookieHeader = order.CookieHeader;

                    OrderState = OrderState.Downloading;
                    var cookieHeader = order.CookieHeader;

                    // Items whose DownloadId is still -1 get their licenses first; for the rest,
                    // the downloader decides whether a restart is needed.
                    await DownloadFirmwares(cookieHeader, firmwareDownloads, cts.Token).ConfigureAwait(false);

                    OrderState = downloads.Items.All(d => d.DownloadState == DownloadState.Finished) ? OrderState.Finished : OrderState.Failed;
                    Log.Debug($"Downloads have finished, resulted orderstate is {OrderState}");
                }
                else
                {
                    OrderState = OrderState.Failed;
                }

                if (cts.IsCancellationRequested)
                {
                    Log.Debug("DataStore order download was canceled");
                    OrderState = OrderState.Canceled;
                }

                HandleFinishedDownload(OrderState == OrderState.Finished);
                ClearSavedDownloadState();

            }
            catch (Exception e)
            {
                // This path only logs and sets Failed; the storages are not told, and the saved
                // setting is left as it was.
                Log.Debug("While trying to download order an exception occured: " + e.Message + "\n" + e.StackTrace);
                OrderState = OrderState.Failed;
            }


            cts = null;

        }


        /// <summary>
        /// Any DataStoreOrderException from the fetch or the parse becomes a null result; other
        /// exceptions reach the caller.
        /// </summary>
        private async Task<OrderDescription> GetDataStoreOrderDescription(string orderUrl, string cookieHeader)
        {
            OrderDescription order = null;
            try
            {
                string orderJson = await DownloadOrderDescription(orderUrl, cookieHeader, cts.Token).ConfigureAwait(false);
                order = parser.ParseDataStoreOrder(orderJson);
            }
            catch (DataStoreOrderException e)
            {
                Log.Warn($"Failed to get DataStore order: {e.Message}");
            }

            return order;
        }

        public void CancelDownload()
        {
            Log.Debug("DataStore order download cancellation requested");
            // Uses null-conditional access because cts exists only while a run is in progress.
            cts?.Cancel();
        }

        private async Task DownloadFirmwares(string cookieHeader, List<DownloadItem<FirmwareOrderItem>> firmwareDownloads, CancellationToken cancellationToken)
        {
            Log.Debug("Downloading firmwares");

            // An empty list returns at once, without creating downloadReady.
            if (firmwareDownloads.Any())
            {
                bool success = true;

                // An id of -1 marks an item the downloader has never started, as in a fresh order.
                // If any item has it, licenses are fetched for every item, and a single failure
                // skips all firmware downloads.
                if (firmwareDownloads.Any(i => i.DownloadId == -1L))
                {
                    success = await DownloadFirmwareLicenses(cookieHeader, firmwareDownloads, cancellationToken).ConfigureAwait(false);
                }

                if (success)
                {
                    // The count starts at zero, so the wait below blocks until ItemOnStateChanged
                    // releases it.
                    downloadReady = new SemaphoreSlim(0);

                    foreach (DownloadItem<FirmwareOrderItem> item in firmwareDownloads)
                    {
                        // Skips items that are already Finished or that the downloader reports as
                        // done for the stored id, as can happen after a resume.
                        if (item.DownloadState != DownloadState.Finished && !downloader.DownloadSuccessful(item.DownloadId))
                        {
                            long id;
                            // Found by reference, because DownloadItem does not override Equals;
                            // the item must be in savedFirmwareDownloads.
                            var workingCopyDownloadIndex = savedFirmwareDownloads.IndexOf(item);

                            // The handler is attached before the start so that a state change
                            // during the start is not missed.
                            item.StateChanged += ItemOnStateChanged;
                            // If the start fails, the loop stops and later items are not started.
                            if (!downloader.StartFirmwareDownloadAsync(item, cookieHeader, out id))
                            {
                                item.StateChanged -= ItemOnStateChanged;
                                break;
                            }

                            // Records the new id so that a save taken now lets a resume ask the
                            // downloader about this download.
                            savedFirmwareDownloads[workingCopyDownloadIndex].DownloadId = id;

                            // Cancellation is checked only after each start, and the remaining
                            // items are then left unstarted.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Log.Debug("Cancelling firmware download");
                                downloader.CancelFirmwareDownload();
                                break;
                            }

                            if (item.DownloadState == DownloadState.Failed)
                            {
                                Log.Debug("Download status is failed..");
                                break;
                            }

                        }
                        else
                        {
                            // The handler is attached just for this transition, so marking an
                            // already-done item Finished can release downloadReady. For example,
                            // with all features done and two firmwares already finished, the
                            // second one's Finished makes every item Finished, the count reaches
                            // 1, and the wait returns at once.
                            item.StateChanged += ItemOnStateChanged;
                            item.Report(1.0);
                            item.DownloadState = DownloadState.Finished;
                            item.StateChanged -= ItemOnStateChanged;
                            continue;
                        }
                    }

                    try
                    {
                        Log.Debug("Trying to wait downloadReady..");
                        // Wakes when every item in downloads is Finished or any item is Failed.
                        // Cancellation throws instead, and the downloader is then told to stop.
                        await downloadReady.WaitAsync(cancellationToken).ConfigureAwait(false);
                        Log.Debug("Finished waiting downloadReady..");
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Debug("Cancellation requested while downloading firmware");
                        downloader.CancelFirmwareDownload();
                    }
                    finally
                    {
                        // Detaches the handler from every item, whether started or not; removing a
                        // handler that was never attached has no effect.
                        foreach (DownloadItem<FirmwareOrderItem> item in firmwareDownloads)
                        {
                            item.StateChanged -= ItemOnStateChanged;
                        }
                    }

                }

            }
        }

        private async Task<bool> DownloadFirmwareLicenses(string cookieHeader, List<DownloadItem<FirmwareOrderItem>> firmwareDownloads, CancellationToken cancellationToken)
        {
            bool success = true;

            Log.Debug("Downloading firmware licenses");

            foreach (DownloadItem<FirmwareOrderItem> item in firmwareDownloads)
            {
                // Licenses are fetched one at a time, and the first failure stops the loop.
                if (!await downloader.DownloadFirmwareLicense(item, cookieHeader, cancellationToken).ConfigureAwait(false))
                {
                    Log.Debug("Downloading firmware license failed..");
                    success = false;
                    break;
                }
            }

            return success;
        }

        private void ItemOnStateChanged(object sender, EventArgs eventArgs)
        {
            // Looks at every item in downloads, features included. Several events can each call
            // Release, but the single wait consumes only one of them.
            if (downloads.Items.All(i => i.DownloadState == DownloadState.Finished) || downloads.Items.Any(i => i.DownloadState == DownloadState.Failed))
            {
                downloadReady?.Release();
            }
        }


        private async Task<bool> DownloadFeatures(string cookieHeader, List<DownloadItem<FeatureOrderItem>> featureDownloads, CancellationToken cancellationToken)
        {
            bool success = true;
            Log.Debug("Downloading feature orders");

            foreach (DownloadItem<FeatureOrderItem> item in featureDownloads)
            {
                Log.Debug($"Item {item.Name} is in state {item.DownloadState}");
                // Features are fetched in sequence; the first false result stops the rest, and the
                // method then returns false.
                if (!await downloader.DownloadFeatureAsync(item, cookieHeader, cancellationToken).ConfigureAwait(false))
                {
                    success = false;
                    break;
                }
            }

            return success;
        }

        public string GetOrderState()
        {
            // All is true on an empty list, so with nothing ordered the result is empty; it is
            // also empty while either saved list is null. On this branch the storages are told the
            // outcome, counted as success only when OrderState is Finished.
            if (downloads.Items.All(d => d.DownloadState == DownloadState.Finished) || savedFeatureDownloads == null || savedFirmwareDownloads == null)
            {
                HandleFinishedDownload(OrderState == OrderState.Finished);
                Log.Debug("Download finished: saved empty state");
                return string.Empty;
            }

            var savedOrderDescription = new SavedOrderDescription
            {
                FeatureOrders = savedFeatureDownloads,
                FirmwareOrders = savedFirmwareDownloads,
                CookieHeader = savedCookieHeader
            };

            // This string is what DownloadSavedOrderAsync later hands to
            // SavedOrderDescriptionParser.
            string orderInJson = JsonConvert.SerializeObject(savedOrderDescription);
            Log.Debug("Serialized product in JSON format, length: " + orderInJson.Length);
            return orderInJson;
        }

        private void HandleFinishedDownload(bool success)
        {
            featureStorage.DownloadFinished(success);
            firmwareStorage.DownloadFinished(success);
        }

        public void SaveDownloadState()
        {
            Log.Debug("Save current order state.");
            // An empty string is stored when nothing is left to resume.
            settingsStorage.SetValue(SettingsKey.SavedDownload, GetOrderState());
        }

        private string GetSavedDownloadState()
        {
            return settingsStorage.GetValue(SettingsKey.SavedDownload, string.Empty);
        }

        private void ClearSavedDownloadState()
        {
            settingsStorage.SetValue(SettingsKey.SavedDownload, string.Empty);
        }

        public void Clean()
        {
            Log.Debug("Clean saved download state and partial downloads");

            ClearSavedDownloadState();
            // Passing false marks the previous download as unsuccessful in both storages.
            HandleFinishedDownload(false);
        }

        private async Task<string> DownloadOrderDescription(string url, string cookieHeader, CancellationToken cancellationToken)
        {
            Log.Debug("Downloading DataStore order");

            string orderJson;
            try
            {
                orderJson = await httpOperations.DownloadStringAsync(url, cancellationToken, cookieHeader, false).ConfigureAwait(false);
            }
            catch (HttpException e)
            {
                Log.Warn($"Failed to download order: {e.Message}");
                // HttpException is rewrapped so that the single catch in
                // GetDataStoreOrderDescription covers both fetch and parse failures.
                throw new DataStoreOrderException("Failed to download DataStore order", e);
            }

            return orderJson;
        }

        /// <summary>
        /// Tracks one order item: its downloader id, state and progress, plus the local paths for
        /// its package and license.
        /// </summary>
        public class DownloadItem<T> : IDownloadItem, IProgress<double> where T : OrderItem
        {
            private DownloadState downloadState;

            public T OrderItem { get; }

            /// <summary>
            /// Stays -1 until the downloader assigns an id.
            /// </summary>
            public long DownloadId { get; set; } = -1L;

            public DownloadItem(T orderItem, IStorage storage)
            {
                OrderItem = orderItem;
                // The name is a Unix timestamp, an underscore and a random file name, and the same
                // name is reused under the storage's package and license folders.
                string fileName = Timestamp.CreateUnixTimestamp() + "_" + System.IO.Path.GetRandomFileName();
                PackageDownloadPath = System.IO.Path.Combine(storage.PackageDownloadPath, fileName);
                LicenseDownloadPath = System.IO.Path.Combine(storage.LicenseDownloadPath, fileName);
            }

            /// <summary>
            /// Restores an item from its saved id, state, progress and paths; no new file names are
            /// created.
            /// </summary>
            public DownloadItem(T orderItem, long downloadId, DownloadState downloadState, double progress, string packageDownloadPath, string licenceDownloadPath)
            {
                OrderItem = orderItem;
                DownloadId = downloadId;
                // Goes through the property, which raises StateChanged, though no handler can be
                // attached yet.
                DownloadState = downloadState;
                Progress = progress;
                PackageDownloadPath = packageDownloadPath;
                LicenseDownloadPath = licenceDownloadPath;
            }

            public DownloadState DownloadState
            {
                get { return downloadState; }
                set
                {
                    downloadState = value;
                    // Raised on every set, even when the value is unchanged; this lets
                    // DownloadFirmwares re-evaluate completion for items that are already
                    // finished.
                    StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public double Progress { get; private set; }
            public string Name => OrderItem.Name;
            public string PackageUrl => OrderItem.PackageUrl;
            public string LicenseUrl => OrderItem.LicenseUrl;
            public string ReleaseNotes => OrderItem.ReleaseNotes;
            public string PackageDownloadPath { get; }
            public string LicenseDownloadPath { get; }

            public event EventHandler<EventArgs> StateChanged;
            public event EventHandler<EventArgs> ProgressChanged;

            public void Report(double value)
            {
                // DownloadFirmwares reports 1.0 for firmwares it finds already finished.
                Progress = value;
                ProgressChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Every set raises OrderStateChanged, so a run emits Initializing, then usually
        /// Downloading, then a final state. A cancel adds Canceled after Finished or Failed.
        /// </summary>
        public OrderState OrderState
        {
            get { return orderState; }
            set
            {
                orderState = value;
                OrderStateChanged?.Invoke(this, new OrderStateChangedEventArgs(orderState));
            }
        }

        public event EventHandler<OrderStateChangedEventArgs> OrderStateChanged;

        /// <summary>
        /// The shape that GetOrderState serializes; its property names become the JSON keys.
        /// </summary>
        public class SavedOrderDescription : ISavedOrderDescription
        {
            public IList<DownloadItem<FirmwareOrderItem>> FirmwareOrders { get; set; }
            public IList<DownloadItem<FeatureOrderItem>> FeatureOrders { get; set; }
            public string CookieHeader { get; set; }
        }

        private OrderState orderState;
        /// <summary>
        /// Replaced on each DownloadFirmwares run, and ItemOnStateChanged releases whichever
        /// instance is current.
        /// </summary>
        private SemaphoreSlim downloadReady;

        private CancellationTokenSource cts;
    }
}
