/*
 * Builds the Autofac container from the supplied builder plus the app's modules, then shows either
 * the main page or the login page inside a NavigationPage that is the detail of a
 * MasterDetailPage. The constructor must create the navigation page before building the container,
 * because the container registers its Navigation object. Login success, logout, language change
 * and token expiry all go through UpdateNavigation, which rebuilds the page stack. Push and pop
 * handlers start and stop error polling and the device scanner, set bar colours, save settings and
 * dispose pages. OnSleep and OnResume compare the saved and current connection state, reset the
 * navigation when the link was lost, and resume saved downloads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Common.Logging;
using Synovia.Core;
using Synovia.Core.Authentication;
using Synovia.Core.Connectivity;
using Synovia.Core.Downloader;
using Synovia.Core.ErrorLog;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Http;
using Synovia.Core.IoT;
using Synovia.Core.Kbf;
using Synovia.Core.Localization;
using Synovia.Core.Login;
using Synovia.Core.PeriodicTask;
using Synovia.Core.Reporting;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Synovia.Core.WifiDirect;
using Synovia.MaintenanceTool.Converters;
using Synovia.MaintenanceTool.Dialogs;
using Synovia.MaintenanceTool.Localization;
using Synovia.MaintenanceTool.ViewModels;
using Synovia.MaintenanceTool.Views;
using Xamarin.Forms;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Wbf;
using Synovia.Core.Compression;
using Synovia.MaintenanceTool.DataStore;
using Synovia.Core.Features;
using Synovia.Core.LicenseStatus;
using Synovia.Core.Backup;
using Synovia.Core.USB;
using Synovia.Core.LicenseData;

namespace Synovia.MaintenanceTool
{
    public partial class App : Application, IContainerResolver
    {
        private static readonly ILog Log = Common.Logging.LogManager.GetLogger<App>();

        /// <summary>
        /// Built once in the constructor; Resolve&lt;T&gt; at the end of the class exposes it to
        /// callers that hold this App as an IContainerResolver.
        /// </summary>
        public IContainer Container { get; }

        private ISettingsStorage settingsStorage;
        private IWifiDirectDeviceScanner deviceScanner;
        private IConnectionState connectionState;
        private IActiveErrorMonitor activeErrorMonitor;
        /// <summary>
        /// Set in CreateNavigationPage to the NavigationPage's own navigation, so every push, pop
        /// and rebuild here acts on the detail page's stack.
        /// </summary>
        private INavigation Navigation { get; set; }
        private readonly IWifiDirectConnection wifiDirectConnection;
        private readonly ILoginUtility loginUtility;

        /// <summary>
        /// Each of these three properties calls loginUtility on every read, so checks made after a
        /// login or logout see the current state rather than a value cached at startup.
        /// </summary>
        private bool UsagePrivilege => loginUtility.CheckUsagePrivileges();
        private bool AdminPrivilege => loginUtility.CheckAdminPrivileges();
        private bool GuestPrivilege => loginUtility.CheckGuestPrivileges();

        private readonly MasterDetailPage masterDetailPage;
        private readonly NavigationPage navigationPage;

        /// <summary>
        /// Holds the connection state captured in OnSleep for OnResume to compare against; it stays
        /// false until the first sleep.
        /// </summary>
        private bool connection = false;
        /// <summary>
        /// Starts as a completed task, so awaiting it before any rebuild has been queued returns at
        /// once.
        /// </summary>
        private Task navigationUpdate = Task.CompletedTask;

        private DateTimeToLocalizedTimeConverter DateTimeToLocalizedTimeConverter;
        private DateTimeToLocalizedDateConverter DateTimeToLocalizedDateConverter;
        private DateTimeToLocalizedStringConverter DateTimeToLocalizedStringConverter;

        public App(ContainerBuilder containerBuilder)
        {
            // Must run before CreateNavigationPage, which reads the bar colours from the
            // application resources this call loads.
            InitializeComponent();

            // Comes before CreateContainer because it assigns Navigation, which CreateContainer
            // registers as INavigation; in the other order that registration would get the still
            // unset value.
            navigationPage = CreateNavigationPage();

            Container = CreateContainer(containerBuilder);

            // XAML to requires dependencies to converter
            DateTimeToLocalizedTimeConverter.DateTimeConverter = Container.Resolve<IDateTimeConverter>();
            DateTimeToLocalizedDateConverter.DateTimeConverter = Container.Resolve<IDateTimeConverter>();
            DateTimeToLocalizedStringConverter.DateTimeConverter = Container.Resolve<IDateTimeConverter>();

            // Resolved once and kept in fields for the lifecycle and navigation handlers below.
            settingsStorage = Container.Resolve<ISettingsStorage>();
            deviceScanner = Container.Resolve<IWifiDirectDeviceScanner>();
            connectionState = Container.Resolve<IConnectionState>();
            activeErrorMonitor = Container.Resolve<IActiveErrorMonitor>();
            loginUtility = Container.Resolve<ILoginUtility>();
            wifiDirectConnection = Container.Resolve<IWifiDirectConnection>();
            var loggingManager = Container.Resolve<ILoggingManager>();

            // Subscribed before any page is shown, so a login made on the first page reaches
            // OnLoginSuccessful.
            Container.Resolve<ILoginViewModel>().LoginSuccessful += OnLoginSuccessful;

            // The push is not awaited; the first page is chosen by usage privilege in the same way
            // as in UpdateNavigation.
            navigationPage.PushAsync(UsagePrivilege ? CreateMainPage() : new LoginPage(Container.Resolve<ILoginViewModel>()));
            masterDetailPage = CreateMasterDetailPage(navigationPage);
            MainPage = masterDetailPage;

            // Without usage privilege the menu swipe is disabled, so the master menu cannot be
            // opened while the login page is the root.
            if (!UsagePrivilege)
            {
                masterDetailPage.IsGestureEnabled = false;
            }
            else if (!GuestPrivilege)
            {
                // Start reporting only when Oauth2.0 login has been successful
                Container.Resolve<IReporter>().StartReporting();

                // The token call's return value is not used here.
                Container.Resolve<IAuth0>().GetIdToken();
            }

            // Admin privilege decides here, once at startup, whether detailed and file logging are
            // on.
            if (AdminPrivilege)
            {
                loggingManager.EnableDetailedLogging();
                loggingManager.EnableFileLogging();
            }
            else
            {
                loggingManager.DisableDetailedLogging();
                loggingManager.DisableFileLogging();
            }

            // Language change and token expiry both lead to a full stack rebuild through the same
            // handler.
            Container.Resolve<ITranslationProvider>().LanguageChanged += UpdateNavigation;

            Container.Resolve<IAuth0>().RefreshTokenExpired += UpdateNavigation;
            Container.Resolve<IConnectivity>().ConnectionLost += OnConnectionLost;

            // Clear all cookies after startup, so that no old data is present after possible update
            Container.Resolve<IPlatformService>().ClearCookies();
        }

        /// <summary>
        /// Rebuilds the stack: it disposes every page on it, pops and disposes each modal page,
        /// inserts the new root below the current first page and pops to it, so only the new root
        /// remains. It then stops reporting and closes the menu, or re-enables the menu gesture,
        /// depending on usage privilege.
        /// </summary>
        private void UpdateNavigation(object sender, EventArgs eventArgs)
        {
            // Several sources raise this handler (login, logout, language change, token expiry),
            // and page stack changes are marshalled to the main thread; navigationUpdate ends
            // when the rebuild has run.
            navigationUpdate = Device.InvokeOnMainThreadAsync(async () =>
            {
                // Dispose all pages
                foreach (var page in Navigation.NavigationStack)
                {
                    (page as IDisposable)?.Dispose();
                }

                // The modal count is read once at the start, so the loop pops exactly that many
                // modal pages, disposing each one that implements IDisposable.
                for (var i = Navigation.ModalStack.Count; i > 0; i--) (await Navigation.PopModalAsync() as IDisposable)?.Dispose();

                // Inserting before the first page makes the new page the root; PopToRootAsync then
                // removes the old pages above it.
                Navigation.InsertPageBefore(UsagePrivilege ? CreateMainPage() : new LoginPage(Container.Resolve<ILoginViewModel>()), Navigation.NavigationStack.First());
                await Navigation.PopToRootAsync();
                if (!UsagePrivilege)
                {
                    Container.Resolve<IReporter>().StopReporting();
                    masterDetailPage.IsPresented = false;
                    masterDetailPage.IsGestureEnabled = false;
                }
                else
                {
                    masterDetailPage.IsGestureEnabled = true;
                }
            });
        }

        /// <summary>
        /// Connection loss can be reported off the UI thread, so the refresh is queued to the main
        /// thread.
        /// </summary>
        private void OnConnectionLost(object sender, EventArgs eventArgs)
        {
            MainThreadRunner.BeginInvokeOnMainThread(RefreshNavigationBar);
        }

        /// <summary>
        /// As in the constructor, reporting starts only for non-guest users; then the stack is
        /// rebuilt so the main page replaces the login page.
        /// </summary>
        private void OnLoginSuccessful(object sender, EventArgs args)
        {
            if (!GuestPrivilege)
            {
                Container.Resolve<IReporter>().StartReporting();
            }

            UpdateNavigation(this, EventArgs.Empty);
        }

        private void NavigateToSettings()
        {
            // The returned task is not awaited; a new page and view model are created on every
            // menu request.
            Navigation.PushAsyncSingle(CreateSettingsPage()).Forget();
        }

        private void NavigateToLanguage()
        {
            Navigation.PushAsyncSingle(CreateLanguagePage()).Forget();
        }

        private void NavigateToTools()
        {
            Navigation.PushAsyncSingle(CreateToolsPage()).Forget();
        }

        private Page CreateSettingsPage()
        {
            // The view model is resolved from the container on each call, as in the other page
            // factories below.
            return new SettingsPage(Container.Resolve<SettingsViewModel>());
        }

        private Page CreateLanguagePage()
        {
            return new LanguagePage(Container.Resolve<LanguageListViewModel>());
        }

        private Page CreateToolsPage()
        {
            return new ToolsPage(Container.Resolve<ToolsViewModel>());
        }

        private Page CreateMainPage()
        {
            return new MainPage(Container.Resolve<MainPageViewModel>());
        }

        /// <summary>
        /// Menu selections go to OnMasterDetailNavigationRequested, and a logout triggers the same
        /// rebuild as a language change.
        /// </summary>
        private MasterDetailPage CreateMasterDetailPage(Page detailPage)
        {
            var viewModel = Container.Resolve<MasterPageViewModel>();
            viewModel.NavigationRequested += OnMasterDetailNavigationRequested;
            viewModel.LogOutRequested += UpdateNavigation;

            return new MasterDetailPage()
            {
                Master = new MasterPage(viewModel),
                Detail = detailPage
            };
        }

        private NavigationPage CreateNavigationPage()
        {
            // The resource lookups and casts need both colour keys to be present in the
            // application resources as Color values.
            var navigationPage = new NavigationPage
            {
                BarBackgroundColor = (Color) Resources["SynoviaColorPrimary"],
                BarTextColor = (Color) Resources["SynoviaTextColorPrimary"]
            };

            Navigation = navigationPage.Navigation;
            navigationPage.Popped += NavigationPageOnPopped;
            navigationPage.Pushed += NavigationPageOnPushed;

            return navigationPage;
        }

        /// <summary>
        /// An unknown target throws before the menu is closed; for the three known targets the menu
        /// closes after the push has been started.
        /// </summary>
        private void OnMasterDetailNavigationRequested(object sender, MasterDetailNavigationRequestedEventArgs e)
        {
            switch (e.Target)
            {
                case MasterDetailNavigationTarget.SettingsPage:
                    NavigateToSettings();
                    break;
                case MasterDetailNavigationTarget.LanguagePage:
                    NavigateToLanguage();
                    break;
                case MasterDetailNavigationTarget.ToolsPage:
                    NavigateToTools();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            masterDetailPage.IsPresented = false;
        }

        /// <summary>
        /// Example: pushing SettingsPage sets the primary bar text colour, stops error polling
        /// because StopPollingPage returns true, and starts neither the scanner nor the error
        /// colour.
        /// </summary>
        private void NavigationPageOnPushed(object sender, NavigationEventArgs e)
        {
            navigationPage.BarTextColor = (Color) Resources["SynoviaTextColorPrimary"];
            if (StopPollingPage(e.Page))
            {
                activeErrorMonitor.StopPolling();
            }

            if (e.Page is ConnectionListPage)
            {
                deviceScanner.StartScanner();
            }
            else if (e.Page is ErrorLogPage)
            {
                navigationPage.BarTextColor = (Color) Resources["SynoviaTextColorError"];
            }
        }

        /// <summary>
        /// Mirrors NavigationPageOnPushed: polling restarts when the popped page is one whose push
        /// stopped it, the scanner stops with the connection list, settings are saved when
        /// SettingsPage is popped, and the popped page is disposed last.
        /// </summary>
        private void NavigationPageOnPopped(object sender, NavigationEventArgs e)
        {
            // ErrorLogPage view is not popping all the time, checking it this way
            if (Navigation.NavigationStack.Last() is ErrorLogPage)
            {
                navigationPage.BarTextColor = (Color) Resources["SynoviaTextColorError"];
            }
            else
            {
                navigationPage.BarTextColor = (Color) Resources["SynoviaTextColorPrimary"];
            }

            // Example: popping SettingsPage restarts polling, while popping ErrorLogPage or
            // MainPage leaves polling as it is.
            if (StopPollingPage(e.Page))
            {
                activeErrorMonitor.StartPolling();
            }

            if (e.Page is ConnectionListPage)
            {
                deviceScanner.StopScanner();
            }
            else if (e.Page is ErrorLogPage)
            {
                navigationPage.BarTextColor = (Color) Resources["SynoviaTextColorPrimary"];
            }
            else if (e.Page is SettingsPage)
            {
                SaveSettings();
            }
            else if (e.Page is FirmwareUpdatePage)
            {
                // After leaving the firmware update page, the device list view model is refreshed
                // with a null argument.
                Container.Resolve<IDeviceListViewModel>().Update(null);
            }

            (e.Page as IDisposable)?.Dispose();
        }

        /// <summary>
        /// True for every page except ErrorLogPage and MainPage, so polling runs only while one of
        /// those two is the page being returned to or pushed.
        /// </summary>
        private bool StopPollingPage(Page page)
        {
            return !(page is ErrorLogPage || page is MainPage);
        }

        /// <summary>
        /// Registers all modules, then the Navigation instance and this App, and builds the
        /// container once; Navigation must already be set.
        /// </summary>
        private IContainer CreateContainer(ContainerBuilder builder)
        {
            builder.RegisterModule<UiModule>();
            builder.RegisterModule<HttpModule>();
            builder.RegisterModule<KbfModule>();
            builder.RegisterModule<PeriodicTaskModule>();
            builder.RegisterModule<ReportingModule>();
            builder.RegisterModule<LocalizationModule>();
            builder.RegisterModule<FirmwareUpdateModule>();
            builder.RegisterModule<DeviceInfoModule>();
            builder.RegisterModule<LoginModule>();
            builder.RegisterModule<DataStoreModule>();
            builder.RegisterModule<FeaturesModule>();
            builder.RegisterModule<LicenseDataModule>();
            builder.RegisterModule<IoTModule>();
            builder.RegisterModule<ConnectivityModule>();
            builder.RegisterModule<AuthenticationModule>();
            builder.RegisterModule<TaskModule>();
            builder.RegisterModule<DownloaderModule>();
            builder.RegisterModule<CompressionModule>();
            builder.RegisterModule<ErrorLogModule>();
            builder.RegisterModule<WbfModule>();
            builder.RegisterModule<SerialNumberStatusModule>();
            builder.RegisterModule<BackupModule>();
            builder.RegisterModule<UsbDataModule>();

            builder.RegisterInstance(Navigation).As<INavigation>();
            
            // Lets services resolve other types through this App instead of holding the container
            // directly.
            builder.RegisterInstance(this).As<IContainerResolver>();

            var container = builder.Build();
            
            return container;
        }

        protected override void OnStart()
        {
            Log.Debug("Start");
            // A download saved before the process last went to sleep is picked up at launch as
            // well as on resume.
            ContinueSavedDownload();
        }

        /// <summary>
        /// An order download that OnSleep saved and that is no longer running resumes for a
        /// signed-in user; without usage privilege its partial files go.
        /// </summary>
        private void ContinueSavedDownload()
        {
            var orderState = Container.Resolve<IDataStoreOrderDownloader>().OrderState;
            // Example: an empty saved value returns at once; a saved value while the downloader is
            // Downloading or Initializing also returns, so a running download is not restarted.
            if (string.IsNullOrEmpty(settingsStorage.GetValue(SettingsKey.SavedDownload, string.Empty)) ||
                orderState == OrderState.Downloading || orderState == OrderState.Initializing)
            {
                return;
            }
            if (UsagePrivilege)
            {
                Container.Resolve<DataStoreViewModel>().ResumeToDownload();
            }
            else
            {
                Container.Resolve<DataStoreViewModel>().CleanPreviousDownload();
            }
        }

        protected override void OnSleep()
        {
            Log.Debug("Sleep");

            // Captured for OnResume, which resets the navigation if the state differs when the app
            // returns.
            connection = connectionState.IsConnected();

            Log.Debug($"Save connection state as: {connection}");

            // resume called only if onsleep is completed and there is no such thing as garanteed oncomplete for onsleep
            // so we try to save usablity info if success than user can use the app when returning from background
            Container.Resolve<IDataStoreOrderDownloader>().SaveDownloadState();
        }

        protected override void OnResume()
        {
            Log.Debug("Resume");
            // All resume handling, including resuming downloads, runs only while the user has
            // usage privilege.
            if (UsagePrivilege)
            {
                Log.Debug($"Loaded connection state as: {connection}, current state is: " + connectionState.IsConnected());
                // Only a change matters, and only a change to disconnected triggers the reset; a
                // change from disconnected to connected does nothing in this block.
                if (connection != connectionState.IsConnected())
                {
                    if (connectionState.IsConnected().Equals(false))
                    {
                        MainThreadRunner.BeginInvokeOnMainThread(async () =>
                        {
                            // The top page must be read before UpdateNavigation rebuilds the
                            // stack.
                            var currentPage = Navigation.NavigationStack.Last();

                            FirmwareUpdatePage firmwareUpdatePage = currentPage as FirmwareUpdatePage;
                            
                            // This rebuilds the whole stack, so the top page is captured above
                            // beforehand; the rebuild is queued after this work and awaited.
                            UpdateNavigation(null, EventArgs.Empty);
                            await navigationUpdate;

                            // A firmware update that has left the Idle state is put back on top
                            // after the reset, so the user returns to it instead of the main page;
                            // the rebuild disposed it, so it is bound to its view model again.
                            if (firmwareUpdatePage != null && firmwareUpdatePage.ViewModel.State != FirmwareUpdateState.Idle)
                            {
                                firmwareUpdatePage.BindingContext = firmwareUpdatePage.ViewModel;
                                await Navigation.PushAsync(currentPage);
                            }


                            Log.Debug("Reset view to main page");
                            // The connection-lost dialog handler runs after the reset, with a null
                            // sender.
                            Container.Resolve<IConnectionDialogs>().OnConnectionLost(null, EventArgs.Empty);
                        });
                    }
                }

                // The flag is cleared after peer discovery restarts, so the restart happens only
                // on the first resume after it was set.
                if (wifiDirectConnection.ResumeAfterGpsEnabled)
                {
                    // Re-init peer discovery if resumed from another app after GPS was turned on
                    wifiDirectConnection.StartPeerDiscovery();
                    wifiDirectConnection.ResumeAfterGpsEnabled = false;
                }

                ContinueSavedDownload();

                // Both package stores are notified on each privileged resume.
                Container.Resolve<IFirmwareStorage>().PackagesUpdated();
                Container.Resolve<IFeatureStorage>().PackagesUpdated();
            }
        }

        private void SaveSettings()
        {
            // Called when SettingsPage is popped; it stores the data store base URL currently held
            // by DataStoreViewModel.
            settingsStorage.SetValue(SettingsKey.DataStoreUrl, Container.Resolve<DataStoreViewModel>().DataStoreBaseUrl);
        }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }
    }
}
