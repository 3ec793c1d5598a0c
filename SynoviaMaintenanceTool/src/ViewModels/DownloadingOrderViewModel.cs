/*
 * Mirrors a data-store order download for its page. The downloader's Downloads list is connected,
 * and on every change set the whole DownloadItems collection is rebuilt. The old item view models
 * are disposed first, so their progress handlers are released. Order-state events become
 * OrderState change notices, and CancelCommand calls the downloader's CancelDownload. Dispose
 * undoes both subscriptions and disposes the current items.
 */
using System;
using System.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using Synovia.MaintenanceTool.DataStore;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// The order download page: the downloader's items with their progress and the order's state.
    /// </summary>
    public class DownloadingOrderViewModel : BaseViewModel, IDownloadingOrderViewModel
    {
        private readonly IDataStoreOrderDownloader orderDownloader;
        private readonly IDisposable downloadsSubscription;
        private bool displayBackToDatastoreButton;

        public DownloadingOrderViewModel(IDataStoreOrderDownloader orderDownloader, INavigation navigation)
        {
            this.orderDownloader = orderDownloader;
            Navigation = navigation;
            CancelCommand = new Command(orderDownloader.CancelDownload);
            orderDownloader.OrderStateChanged += OnOrderStateChanged;
            // Each change set, whatever it contains, triggers a full ResetItems rather than
            // applying its individual changes. The posted call reads Downloads.Items at the moment
            // it runs.
            downloadsSubscription = orderDownloader.Downloads.Connect()
                .Subscribe(changes => MainThreadRunner.BeginInvokeOnMainThread(ResetItems));
        }

        public ObservableCollectionExtended<DownloadItemViewModel> DownloadItems { get; } = new ObservableCollectionExtended<DownloadItemViewModel>();

        public bool DisplayBackToDatastoreButton
        {
            get => displayBackToDatastoreButton;
            set
            {
                displayBackToDatastoreButton = value;
                OnPropertyChanged();
            }
        }

        public OrderState OrderState => orderDownloader.OrderState;

        public INavigation Navigation { get; }

        public ICommand CancelCommand { get; }

        public void Dispose()
        {
            orderDownloader.OrderStateChanged -= OnOrderStateChanged;
            downloadsSubscription.Dispose();
            DisposeItems();
        }

        private void OnOrderStateChanged(object sender, OrderStateChangedEventArgs e)
        {
            MainThreadRunner.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(OrderState)));
        }

        private void ResetItems()
        {
            // Disposing before Load detaches the old view models from their items. Without it,
            // each reset would leave handlers raising notices for rows no longer shown.
            DisposeItems();
            DownloadItems.Load(orderDownloader.Downloads.Items.Select(item => new DownloadItemViewModel(item)));
        }

        private void DisposeItems()
        {
            foreach (var item in DownloadItems)
            {
                item.Dispose();
            }
        }
    }
}
