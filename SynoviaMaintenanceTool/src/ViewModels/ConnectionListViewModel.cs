/*
 * Keeps an observable list of devices found by a Wi-Fi Direct scanner and starts a connection when
 * one of them asks to connect. The constructor and the scanner's DevicesUpdated event both call
 * Update. Update rebuilds the list on the main thread and keeps devices already shown in their
 * previous order. Each device view model's ConnectRequested event goes to OnConnectRequested,
 * which lets only one connection attempt run at a time. When connectivity reports Connected and
 * this list's page is on top of the navigation stack, the page is popped and the connecting dialog
 * is closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;
using Synovia.Core.WifiDirect;
using Synovia.MaintenanceTool.Dialogs;
using Synovia.MaintenanceTool.Views;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class ConnectionListViewModel : BaseViewModel
    {
        public ObservableCollection<ConnectableDeviceViewModel> Devices { get; }

        /// <summary>
        /// Recomputed on each read; Update raises its change notification by hand, because changes
        /// to Devices do not notify this property.
        /// </summary>
        public bool DevicesFound => Devices.Any();

        private readonly object devicesLock = new object();

        private readonly IWifiDirectDeviceScanner deviceScanner;
        private readonly ITranslationProvider translationProvider;
        private readonly IConnectivity connectivity;
        private readonly INavigation navigation;
        private readonly ITaskFactory taskFactory;
        private readonly IConnectionDialogs connectionDialogs;

        /// <summary>
        /// Set while a connection attempt is running, so further taps are ignored until that
        /// attempt finishes.
        /// </summary>
        private bool connectionRequested;

        public ConnectionListViewModel(IWifiDirectDeviceScanner deviceScanner, ITranslationProvider translationProvider,
            IConnectivity connectivity, INavigation navigation, ITaskFactory taskFactory, IConnectionDialogs connectionDialogs)
        {
            this.deviceScanner = deviceScanner;
            this.translationProvider = translationProvider;
            this.connectivity = connectivity;
            this.navigation = navigation;
            this.taskFactory = taskFactory;
            this.connectionDialogs = connectionDialogs;

            Devices = new ObservableCollection<ConnectableDeviceViewModel>();
            // Fills the list from the scanner's current devices before subscribing to later
            // updates.
            Update();

            deviceScanner.DevicesUpdated += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(Update);
            connectivity.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private void Update()
        {
            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                lock (devicesLock)
                {
                    // Names of the devices shown now, in display order, used to keep that order
                    // after the rebuild.
                    var list = new List<string>();
                    foreach (var vm in Devices)
                    {
                        // Detaches the old view models before clearing, so discarded entries no
                        // longer start connections.
                        vm.ConnectRequested -= OnConnectRequested;
                        list.Add(vm.Name);
                    }

                    Devices.Clear();

                    foreach (var device in OrderByPrevious(list, deviceScanner.Devices))
                        Devices.Add(CreateDeviceVm(device));

                    OnPropertyChanged(nameof(DevicesFound));
                }
            });
        }

        private List<IConnectibleDevice> OrderByPrevious(List<string> oldOrder, IEnumerable<IConnectibleDevice> devices)
        {
            IEnumerable<IConnectibleDevice> deviceList = devices.ToList();
            // Join walks oldOrder first, so devices still present keep their old positions; new
            // devices are then appended in scanner order. Example: old names [B, A] and scanner
            // devices [A, C, B] give [B, A, C].
            var result = oldOrder.Join(deviceList, name => name, device => device.Name, (name, device) => device)
                .ToList();
            foreach (var device in deviceList)
                if (!result.Contains(device))
                    result.Add(device);

            return result;
        }

        ConnectableDeviceViewModel CreateDeviceVm(IConnectibleDevice device)
        {
            var vm = new ConnectableDeviceViewModel(device, translationProvider);
            vm.ConnectRequested += OnConnectRequested;

            return vm;
        }

        void OnConnectRequested(object sender, ConnectibleDeviceEventArgs e)
        {
            if (!connectionRequested)
            {
                connectionRequested = true;
                taskFactory.StartNew(async () =>
                {
                    try
                    {
                        await connectivity.EstablishConnectionAsync(e.Device).RethrowExceptions().ConfigureAwait(false);
                    }
                    finally
                    {
                        // Cleared when the connect call throws too, so a later tap connects again.
                        connectionRequested = false;
                    }
                });
            }
        }

        void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.ConnectionState == ConnectionState.Connected)
            {
                MainThreadRunner.BeginInvokeOnMainThread(async () =>
                {
                    if (navigation.NavigationStack.Last() is ConnectionListPage)
                    {
                        await navigation.PopAsync();
                        // Hide dialog after view has been closed
                        connectionDialogs.CloseConnectingDialog();
                    }
                });
            }
        }
    }
}
