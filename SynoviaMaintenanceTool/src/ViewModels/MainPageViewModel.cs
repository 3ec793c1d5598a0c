/*
 * Backs the main page. It turns the state of child view models and of connectivity into button
 * labels, command availability and device status, and opens each feature page. The constructor
 * subscribes to collection and property changes from the child view models and connectivity. Each
 * handler re-raises PropertyChanged for the computed properties that depend on the source, so the
 * bindings re-read them. Navigation builds pages through pageFactory around the shared child view
 * models, so every page push reuses the same view model instance. After opening the features and
 * orders pages it may show a tampered-device dialog.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.LicenseStatus;
using Synovia.Core.USB;
using Synovia.Core.WifiDirect;
using Xamarin.Forms;
using Synovia.Core.Tasks;
using Synovia.Core.Localization;
using Synovia.MaintenanceTool.Views;
using Synovia.Core.Login;
using System.Threading.Tasks;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<MainPageViewModel>();

        private readonly ITranslationProvider translationProvider;
        private readonly INavigation navigation;
        private readonly IConnectivity connectivity;
        private readonly IFirmwareUpdatesListViewModel firmwareUpdatesListViewModel;
        private readonly IFeaturesListViewModel featuresListViewModel;
        private readonly IOrdersListViewModel ordersListViewModel;
        private readonly IBackupsViewModel backupsViewModel;
        private readonly ConnectionListViewModel connectionListViewModel;
        private readonly DataStoreViewModel dataStoreViewModel;
        private readonly IErrorLogViewModel errorLogViewModel;
        private readonly IPageFactory pageFactory;
        private readonly IPlatformService platformService;
        private readonly IWifiDirectConnection wifiDirectConnection;
        private readonly ISerialNumberStatusProvider statusProvider;
        private readonly IDialogService dialogService;
        private readonly ITaskFactory taskFactory;
        private readonly ILoginUtility loginUtility;

        public MainPageViewModel(
            ITranslationProvider translationProvider,
            INavigation navigation,
            IConnectivity connectivity,
            IFirmwareUpdatesListViewModel firmwareUpdatesListViewModel, 
            DataStoreViewModel dataStoreViewModel,
            IFeaturesListViewModel featuresListViewModel,
            IOrdersListViewModel ordersListViewModel,
            IPageFactory pageFactory,
            ConnectionListViewModel connectionListViewModel,
            IErrorLogViewModel errorLogViewModel, 
            IPlatformService platformService, 
            IWifiDirectConnection wifiDirectConnection,
            ISerialNumberStatusProvider statusProvider,
            IDialogService dialogService,
            ITaskFactory taskFactory,
            IBackupsViewModel backupsViewModel,
            ILoginUtility loginUtility)
        {
            this.translationProvider = translationProvider;
            this.navigation = navigation;
            this.connectivity = connectivity;
            this.firmwareUpdatesListViewModel = firmwareUpdatesListViewModel;
            this.dataStoreViewModel = dataStoreViewModel;
            this.featuresListViewModel = featuresListViewModel;
            this.ordersListViewModel = ordersListViewModel;
            this.pageFactory = pageFactory;
            this.connectionListViewModel = connectionListViewModel;
            this.errorLogViewModel = errorLogViewModel;
            this.platformService = platformService;
            this.wifiDirectConnection = wifiDirectConnection;
            this.statusProvider = statusProvider;
            this.dialogService = dialogService;
            this.taskFactory = taskFactory;
            this.backupsViewModel = backupsViewModel;
            this.loginUtility = loginUtility;

            // These wirings are the only source of label refreshes. A label whose source has no
            // handler here is not re-read when that source changes.
            firmwareUpdatesListViewModel.FirmwaresGrouped.CollectionChanged += FirmwaresGroupedOnCollectionChanged;
            featuresListViewModel.PropertyChanged += FeaturesListViewModelOnPropertyChanged;
            ordersListViewModel.Orders.CollectionChanged += OrdersOnCollectionChanged;
            backupsViewModel.PropertyChanged += BackupsListViewModelOnPropertyChanged;
            backupsViewModel.BackupsGrouped.CollectionChanged += BackupsGroupedOnCollectionChanged;

            // SerialNumber, ConnectionState and UsbState are read straight from connectivity.
            // These three events are what make the bindings refresh them.
            connectivity.SerialNumberChanged += ConnectivityOnSerialNumberChanged;
            connectivity.ConnectionStateChanged += OnConnectionStateChanged;
            connectivity.UsbStateChanged += OnUsbStateChanged;

            errorLogViewModel.PropertyChanged += ErrorLogViewModelOnPropertyChanged;
        }

        private void ErrorLogViewModelOnPropertyChanged(
            object sender, 
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // ActiveErrors is derived from ActiveErrorDevice, so both are re-raised together.
            if (e.PropertyName == nameof(IErrorLogViewModel.ActiveErrorDevice))
            {
                OnPropertyChanged(nameof(ActiveErrors));
                OnPropertyChanged(nameof(ActiveErrorDevice));
            }
        }

        private void OnUsbStateChanged(object sender, System.EventArgs e)
        {
            // The command getters build a new Command on every read. Raising their names makes
            // bindings fetch a fresh instance whose CanExecute sees the new USB state.
            OnPropertyChanged(nameof(UsbState));
            OnPropertyChanged(nameof(BackupsCommand));
            OnPropertyChanged(nameof(OrdersCommand));
            OnPropertyChanged(nameof(LicensesCommand));
            OnPropertyChanged(nameof(ErrorLogCommand));
        }

        /// <summary>
        /// True exactly when the error log view model currently reports a device.
        /// </summary>
        public bool ActiveErrors => ActiveErrorDevice != null;

        public IDeviceViewModel ActiveErrorDevice => errorLogViewModel.ActiveErrorDevice;

        /// <summary>
        /// ErrorLogCommand depends on ConnectionState, so it is refreshed here along with the
        /// serial number.
        /// </summary>
        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            OnPropertyChanged(nameof(ConnectionState));
            OnPropertyChanged(nameof(ErrorLogCommand));
            OnPropertyChanged(nameof(SerialNumber));
        }

        private void FeaturesListViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Other property changes on the features view model are ignored.
            if (args.PropertyName == nameof(IFeaturesListViewModel.InstallableLicenseCount))
            {
                OnPropertyChanged(nameof(LicensesButtonText));
            }
        }

        /// <summary>
        /// BackupsButtonText is refreshed from two sources: this BackupCount change and the grouped
        /// collection handler further down.
        /// </summary>
        private void BackupsListViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IBackupsViewModel.BackupCount))
            {
                OnPropertyChanged(nameof(BackupsButtonText));
            }
        }

        /// <summary>
        /// Read through to loginUtility on every access. This class raises no change for it.
        /// </summary>
        public bool GuestPrivilege => loginUtility.CheckGuestPrivileges();

        public string SerialNumber => connectivity.SerialNumber;

        /// <summary>
        /// Counts items across all groups. For example, groups of 2 and 3 pass 5 to the
        /// translation.
        /// </summary>
        public string FirmwareUpdatesButtonText => 
            translationProvider.Translate(
                "FirmwareUpdatesButtonLabel", 
                firmwareUpdatesListViewModel.FirmwaresGrouped.Sum(x => x.Count)
            );

        /// <summary>
        /// The count is the second argument to Translate, alongside the resource key.
        /// </summary>
        public string LicensesButtonText => 
            translationProvider.Translate("LicensesButtonLabel", featuresListViewModel.InstallableLicenseCount);

        public string OrdersButtonText => 
            translationProvider.Translate("OrdersButtonLabel", ordersListViewModel.OrdersCount);

        public string BackupsButtonText => 
            translationProvider.Translate("BackupsButtonLabel", backupsViewModel.BackupCount);

        public ConnectionState ConnectionState => connectivity.ConnectionState;

        public UsbState UsbState => connectivity.UsbState;

        /// <summary>
        /// Has no CanExecute, so it stays enabled whatever the USB or connection state.
        /// </summary>
        public ICommand FirmwareUpdatesCommand => new Command(NavigateToFirmwareUpdates);

        /// <summary>
        /// Licenses, orders and backups are only enabled while no USB link is up (they run over WiFi Direct).
        /// </summary>
        public ICommand LicensesCommand => new Command(
            NavigateToFeatures,
            () => UsbState == UsbState.Disconnected);

        public ICommand OrdersCommand => new Command(
            NavigateToOrders,
            () => UsbState == UsbState.Disconnected);

        public ICommand BackupsCommand => new Command(
            NavigateToBackups,
            () => UsbState == UsbState.Disconnected);

        public ICommand DataStoreCommand => new Command(NavigateToDataStore);

        /// <summary>
        /// The error log also needs an active connection on top of no USB link.
        /// </summary>
        public ICommand ErrorLogCommand => new Command(
            NavigateToErrorLog, 
            () => ConnectionState == ConnectionState.Connected 
            && UsbState == UsbState.Disconnected);

        public ICommand ConnectCommand => new Command(NavigateToConnectionList);

        /// <summary>
        /// Runs synchronously inside the command, with no navigation.
        /// </summary>
        public ICommand DisconnectCommand => new Command(() => connectivity.ReleaseConnection());

        /// <summary>
        /// Ends any WiFi Direct session before showing the connection list.
        /// </summary>
        private void NavigateToConnectionList()
        {
            wifiDirectConnection.Disconnect();
            navigation.PushAsyncSingle(CreateConnectionListPage()).Forget();
        }

        /// <summary>
        /// Clears the web view cache before each visit to the data store page.
        /// </summary>
        private void NavigateToDataStore()
        {
            platformService.ClearWebViewCache();
            navigation.PushAsyncSingle(CreateDataStorePage()).Forget();
        }

        public void NavigateToFirmwareUpdates()
        {
            navigation.PushAsyncSingle(CreateFirmwareUpdatesPage()).Forget();
        }

        /// <summary>
        /// Clears previous selections first, so the page always opens with nothing selected.
        /// </summary>
        private async void NavigateToFeatures()
        {
            featuresListViewModel.UnselectAll();
            await navigation.PushAsyncSingle(CreateFeaturesPage());
            // Runs only after the push has completed, so the dialog appears over the features
            // page.
            await DisplayWarningIfDeviceTampered();
        }

        /// <summary>
        /// The warning appears only when connected and the serial number status is
        /// Tampered. The dialog is shown from a task started by the task factory and is
        /// awaited.
        /// </summary>
        private async Task DisplayWarningIfDeviceTampered()
        {
            if (ConnectionState == ConnectionState.Connected
                && statusProvider.Status == SerialNumberStatus.Tampered)
            {
                // The await finishes when the started task finishes running DisplayDialog.
                await taskFactory.StartNew(() =>
                {
                    DialogSettings settings = new DialogSettings
                    {
                        Title = translationProvider.Translate("DeviceTamperedDialogTitle"),
                        Message = translationProvider.Translate("DeviceTamperedDialogMessage", SerialNumber),
                        PositiveButtonText = translationProvider.Translate("Close"),
                        DialogStyle = DialogStyle.Error
                    };

                    dialogService.DisplayDialog(settings);
                });
            }
        }

        /// <summary>
        /// Follows the same order as NavigateToFeatures: push the page first, then check for
        /// tampering.
        /// </summary>
        private async void NavigateToOrders()
        {
            await navigation.PushAsyncSingle(CreateOrdersPage());
            await DisplayWarningIfDeviceTampered();
        }

        /// <summary>
        /// Device info is fetched only when connected and only after the page is on screen.
        /// Disconnected, the page opens without that fetch.
        /// </summary>
        private async void NavigateToBackups()
        {
            await navigation.PushAsyncSingle(CreateBackupsPage());
            if (connectivity.ConnectionState == ConnectionState.Connected)
            {
                await backupsViewModel.GetRequiredDeviceInfo();
            }       
        }

        private void NavigateToErrorLog()
        {
            navigation.PushAsyncSingle(CreateErrorLogPage()).Forget();
        }

        /// <summary>
        /// Each factory wraps the injected view model, so repeated visits share the state held by
        /// that view model.
        /// </summary>
        private Xamarin.Forms.Page CreateErrorLogPage()
        {
            return pageFactory.CreatePage<ErrorLogPage, IErrorLogViewModel>(errorLogViewModel);
        }

        private Xamarin.Forms.Page CreateDataStorePage()
        {
            return pageFactory.CreatePage<DataStorePage, DataStoreViewModel>(dataStoreViewModel);
        }

        private Xamarin.Forms.Page CreateFirmwareUpdatesPage()
        {
            return pageFactory.CreatePage<FirmwareUpdatesListPage, IFirmwareUpdatesListViewModel>(firmwareUpdatesListViewModel);
        }

        private Xamarin.Forms.Page CreateFeaturesPage()
        {
            return pageFactory.CreatePage<FeatureListPage, IFeaturesListViewModel>(featuresListViewModel);
        }

        private Xamarin.Forms.Page CreateOrdersPage()
        {
            return pageFactory.CreatePage<OrdersListPage, IOrdersListViewModel>(ordersListViewModel);
        }

        private Xamarin.Forms.Page CreateBackupsPage()
        {
            return pageFactory.CreatePage<BackupsPage, IBackupsViewModel>(backupsViewModel);
        }

        /// <summary>
        /// Any change to the group collection recomputes the summed count.
        /// </summary>
        private void FirmwaresGroupedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(nameof(FirmwareUpdatesButtonText));
        }

        private void OrdersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(nameof(OrdersButtonText));
        }

        private void BackupsGroupedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(nameof(BackupsButtonText));
        }

        private Xamarin.Forms.Page CreateConnectionListPage()
        {
            return pageFactory.CreatePage<ConnectionListPage, ConnectionListViewModel>(connectionListViewModel);
        }

        /// <summary>
        /// Keeps the displayed serial number current when it changes without a connection state
        /// change.
        /// </summary>
        private void ConnectivityOnSerialNumberChanged(object sender, SerialNumberChangedEventArgs args)
        {
            OnPropertyChanged(nameof(SerialNumber));
        }
    }
}
