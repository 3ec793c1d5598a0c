/*
 * Backs a data-store page: it builds the page address from a stored base URL plus the app's
 * identity GUID, and intercepts URLs that point to order files. When a URL looks like an order
 * file, ShouldOverrideUrlLoading starts the order download in the background, passing
 * CookieHeader, and pushes a modal downloading page. ResumeToDownload restarts a saved download
 * the same way. CleanPreviousDownload drops the saved setting and the downloader's state.
 */
using Common.Logging;
using Synovia.Core;
using Synovia.Core.IoT;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Synovia.MaintenanceTool.DataStore;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class DataStoreViewModel : BaseViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<DataStoreViewModel>();

        private readonly IDataStoreOrderDownloader orderDownloader;
        private readonly INavigation navigation;
        private readonly IIdentity identity;
        private readonly ITaskFactory taskFactory;
        private readonly IPageFactory pageFactory;
        private readonly ISettingsStorage settingsStorage;
        private readonly IContainerResolver containerResolver;

        private string dataStoreBaseUrl;

        public string DataStoreBaseUrl
        {
            get => dataStoreBaseUrl;
            set
            {
                if (value != dataStoreBaseUrl)
                {
                    dataStoreBaseUrl = value;
                    // Only Url raises a change notification here; setting an unchanged value
                    // raises none.
                    OnPropertyChanged(nameof(Url));
                }
            }
        }

        /// <summary>
        /// Example: a base of X gives X?hemi=true&amp;androidserial= followed by the identity's
        /// ApplicationGuid.
        /// </summary>
        public string Url => DataStoreBaseUrl + "?hemi=true&androidserial=" + identity.ApplicationGuid;

        private const string OrderFileUrlPart = "/download/zip";
        private const string TestOrderFileUrlPart = "_order.json";

        public string CookieHeader { get; set; }

        public DataStoreViewModel(IDataStoreOrderDownloader orderDownloader, INavigation navigation, IIdentity identity, ITaskFactory taskFactory,
            IPageFactory pageFactory, ISettingsStorage settingsStorage, IContainerResolver containerResolver)
        {
            this.orderDownloader = orderDownloader;
            this.navigation = navigation;
            this.identity = identity;
            this.taskFactory = taskFactory;
            this.pageFactory = pageFactory;
            this.settingsStorage = settingsStorage;
            this.containerResolver = containerResolver;

            // Falls back to the built-in default when no data-store URL setting is stored.
            DataStoreBaseUrl = settingsStorage.GetValue(SettingsKey.DataStoreUrl, "http://datastore.example");
        }

        public bool ShouldOverrideUrlLoading(string url)
        {
            if (IsDataStoreFileUrl(url))
            {
                Log.Debug($"DataStore order file selected.");

                // The download runs as a separate task and is not awaited, so the modal page
                // appears at once.
                taskFactory.StartNew(async () => await orderDownloader.DownloadOrderAsync(url, CookieHeader).RethrowExceptions().ConfigureAwait(false));
                navigation.PushModalAsync(CreateDownloadingOrderPage(displayBackToDatastoreButton: true));

                // True means this URL was taken over here; false leaves it to normal handling.
                return true;
            }

            return false;
        }

        public void ResumeToDownload()
        {
            Log.Debug($"Resume to previous download.");

            taskFactory.StartNew(async () =>
            {
                try
                {
                    await orderDownloader.DownloadSavedOrderAsync().RethrowExceptions().ConfigureAwait(false);
                }
                catch (System.Exception e)
                {
                    // Failures of the resumed download are logged and swallowed, so the
                    // downloading page is still shown.
                    Log.Debug($"Resuming to previous download failed because {e.Message}\n{e.StackTrace}");
                }
            });

            // Pushed on the main thread; this page hides the back-to-datastore button, unlike the
            // one pushed from ShouldOverrideUrlLoading.
            Device.BeginInvokeOnMainThread(() =>
            {
                Log.Debug($"Push saved downloading order page..");
                navigation.PushModalAsync(CreateDownloadingOrderPage(displayBackToDatastoreButton: false));
            });
        }

        public void CleanPreviousDownload()
        {
            settingsStorage.RemoveValue(SettingsKey.SavedDownload);
            orderDownloader.Clean();
        }

        private Page CreateDownloadingOrderPage(bool displayBackToDatastoreButton)
        {
            // The view model is resolved from the container and given the button flag before the
            // page is created around it.
            var viewModel = containerResolver.Resolve<IDownloadingOrderViewModel>();
            viewModel.DisplayBackToDatastoreButton = displayBackToDatastoreButton;
            return pageFactory.CreatePage<Views.DownloadingOrderPage, IDownloadingOrderViewModel>(viewModel);
        }

        private static bool IsDataStoreFileUrl(string url)
        {
            // A plain substring test anywhere in the URL: any address containing /download/zip or
            // _order.json counts as an order file.
            return (url.Contains(OrderFileUrlPart) || url.Contains(TestOrderFileUrlPart));
        }
    }
}
