/*
 * Keeps the firmware updates screen current. Rebuild groups the stored updates by the text of
 * their Family and gets one FirmwareUpdateViewModel per update from the injected factory. It runs
 * at construction and, through MainThreadRunner, whenever the storage or the connection state
 * changes. It then announces the derived availability, connection and serial-number properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Storage;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// The stored firmware updates grouped by product family, with the connected machine's devices;
    /// rebuilt when the storage or the connection changes.
    /// </summary>
    public class FirmwareUpdatesListViewModel : BaseViewModel, IFirmwareUpdatesListViewModel
    {
        private readonly IFirmwareStorage firmwareStorage;
        private readonly IConnectivity connectivity;
        private readonly IDeviceListViewModel deviceListViewModel;
        private readonly Func<IFirmwareUpdate, FirmwareUpdateViewModel> createFirmwareUpdateViewModel;

        public FirmwareUpdatesListViewModel(IFirmwareStorage firmwareStorage, IConnectivity connectivity,
            IDeviceListViewModel deviceListViewModel, Func<IFirmwareUpdate, FirmwareUpdateViewModel> createFirmwareUpdateViewModel)
        {
            this.firmwareStorage = firmwareStorage;
            this.connectivity = connectivity;
            this.deviceListViewModel = deviceListViewModel;
            this.createFirmwareUpdateViewModel = createFirmwareUpdateViewModel;
            firmwareStorage.Updated += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(Rebuild);
            connectivity.ConnectionStateChanged += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(Rebuild);
            Rebuild();
        }

        public ObservableCollection<Group<string, FirmwareUpdateViewModel>> FirmwaresGrouped { get; } =
            new ObservableCollection<Group<string, FirmwareUpdateViewModel>>();

        /// <summary>
        /// True only when at least one group has an update; an empty FirmwaresGrouped gives false.
        /// </summary>
        public bool AvailableFirmwareUpdates => FirmwaresGrouped.Any(group => group.Any());

        public bool WeldingSystemConnected => connectivity.ConnectionState == ConnectionState.Connected;

        public string SerialNumber => connectivity.SerialNumber;

        public ExtendedObservableCollection<IDeviceViewModel> Devices => deviceListViewModel.Devices;

        private void Rebuild()
        {
            // Each rebuild clears all groups and asks the factory again for every stored update.
            FirmwaresGrouped.Clear();
            // GroupBy keeps families in the order they first appear in storage, and updates within
            // a family keep their stored order.
            foreach (var family in firmwareStorage.Firmwares.GroupBy(update => update.Family.ToString()))
            {
                FirmwaresGrouped.Add(new Group<string, FirmwareUpdateViewModel>(family.Key, family.Select(createFirmwareUpdateViewModel)));
            }
            OnPropertyChanged(nameof(AvailableFirmwareUpdates));
            OnPropertyChanged(nameof(WeldingSystemConnected));
            OnPropertyChanged(nameof(SerialNumber));
        }
    }
}
