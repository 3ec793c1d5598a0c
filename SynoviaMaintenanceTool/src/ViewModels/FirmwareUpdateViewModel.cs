/*
 * Represents one stored firmware update through its whole life. It lists with name, licence count
 * and release notes, opens through FirmwareUpdateSelectedCommand, starts through
 * FirmwareUpdateRequestedCommand and closes through FirmwareUpdateFinishedCommand. Starting picks
 * an updater by connection type and hands it to the firmware update service, together with this
 * object as progress listener and the ids of the selected devices. The service then calls Report
 * and ReportDevice, which post state, upload progress and per-device status through
 * MainThreadRunner. State and the last error message together form StateDescription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.MaintenanceTool.Views;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// A stored firmware update: shown in the updates list, opened with the connected machine's
    /// devices (or offline with the devices it updates), and run through the firmware update
    /// service, which reports back here.
    /// </summary>
    public class FirmwareUpdateViewModel : BaseViewModel, IFirmwareUpdateProgressListener
    {
        private readonly IFirmwareUpdate firmwareUpdate;
        private readonly IDeviceListViewModel deviceListViewModel;
        private readonly INavigation navigation;
        private readonly IPageFactory pageFactory;
        private readonly IConnectivity connectivity;
        private readonly IFirmwareUpdateService firmwareUpdateService;
        private readonly IX8FirmwareUpdater x8FirmwareUpdater;
        private readonly ICeciliaFirmwareUpdater ceciliaFirmwareUpdater;
        private readonly IFirmwareStorage firmwareStorage;
        private readonly ITranslationProvider translationProvider;
        private FirmwareUpdateState state;
        private double uploadProgress;
        private string errorMessage;

        public FirmwareUpdateViewModel(IFirmwareUpdate firmwareUpdate, IDeviceListViewModel deviceListViewModel, INavigation navigation,
            IPageFactory pageFactory, IConnectivity connectivity, IFirmwareUpdateService firmwareUpdateService,
            IX8FirmwareUpdater x8FirmwareUpdater, ICeciliaFirmwareUpdater ceciliaFirmwareUpdater, IFirmwareStorage firmwareStorage,
            ITranslationProvider translationProvider)
        {
            this.firmwareUpdate = firmwareUpdate;
            this.deviceListViewModel = deviceListViewModel;
            this.navigation = navigation;
            this.pageFactory = pageFactory;
            this.connectivity = connectivity;
            this.firmwareUpdateService = firmwareUpdateService;
            this.x8FirmwareUpdater = x8FirmwareUpdater;
            this.ceciliaFirmwareUpdater = ceciliaFirmwareUpdater;
            this.firmwareStorage = firmwareStorage;
            this.translationProvider = translationProvider;
            // Built once from the update at construction; the result is a separate list.
            DeviceUpdates = firmwareUpdate.DeviceUpdates.Select(update => new DeviceUpdateViewModel(update, translationProvider)).ToList();
            FirmwareUpdateSelectedCommand = new Command(OpenUpdate);
            FirmwareUpdateRequestedCommand = new Command(StartUpdate);
            FirmwareUpdateCancelledCommand = new Command(() => firmwareUpdateService.CancelUpdate());
            FirmwareUpdateFinishedCommand = new Command(FinishUpdate);
            DeleteCommand = new Command(() => firmwareStorage.RemoveLicense(firmwareUpdate));
        }

        public IFirmwareUpdate FirmwareUpdate => firmwareUpdate;

        public string Name => firmwareUpdate.InstallLicense.FirmwareUpdateName;

        public int LicenseCount => firmwareUpdate.LicenseCount;

        public string ReleaseNotes => firmwareUpdate.ReleaseNotes ?? string.Empty;

        public string SerialNumber => connectivity.SerialNumber;

        public ExtendedObservableCollection<IDeviceViewModel> Devices => deviceListViewModel.Devices;

        public IList<DeviceUpdateViewModel> DeviceUpdates { get; }

        /// <summary>
        /// The setter also announces StateDescription, because that text derives from State.
        /// </summary>
        public FirmwareUpdateState State
        {
            get => state;
            private set
            {
                state = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StateDescription));
            }
        }

        /// <summary>
        /// The state in words, with the machine's error when the update failed.
        /// </summary>
        public string StateDescription => State == FirmwareUpdateState.Failed && !string.IsNullOrEmpty(errorMessage)
            ? translationProvider.Translate(State.ToString()) + ": " + errorMessage
            : translationProvider.Translate(State.ToString());

        public double UploadProgress
        {
            get => uploadProgress;
            private set
            {
                uploadProgress = value;
                OnPropertyChanged();
            }
        }

        public ICommand FirmwareUpdateSelectedCommand { get; }
        public ICommand FirmwareUpdateRequestedCommand { get; }
        public ICommand FirmwareUpdateCancelledCommand { get; }
        public ICommand FirmwareUpdateFinishedCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// The error message is stored before State is set, because State's setter raises the
        /// StateDescription notice that reads it. Every report overwrites the message, so a later
        /// report without one clears it. Progress is kept only for Uploading; other states leave
        /// the last upload value. Example: Report(Failed, 0, message) yields the translated Failed,
        /// a colon and the message.
        /// </summary>
        public void Report(FirmwareUpdateState state, double progress = 0, string errorMessage = null)
        {
            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                this.errorMessage = errorMessage;
                if (state == FirmwareUpdateState.Uploading)
                {
                    UploadProgress = progress;
                }
                State = state;
            });
        }

        public void ReportDevice(string id, UpdateTargetStatus status, int progress)
        {
            MainThreadRunner.BeginInvokeOnMainThread(() =>
                Devices.FirstOrDefault(device => device.Id == id)?.UpdateDeviceUpdateState(status, progress));
        }

        /// <summary>
        /// With a machine connected the update opens with its devices; without one, offline with
        /// the devices the update is for.
        /// </summary>
        private async void OpenUpdate()
        {
            // Reset to Idle before navigating, so a page reopened after an earlier run does not
            // show the old state.
            State = FirmwareUpdateState.Idle;
            // The connection is checked once, when the command runs. The online path first updates
            // the device list for this update, then shows the page.
            if (connectivity.ConnectionState == ConnectionState.Connected)
            {
                await deviceListViewModel.Update(firmwareUpdate);
                await navigation.PushAsyncSingle(pageFactory.CreatePage<FirmwareUpdatePage, FirmwareUpdateViewModel>(this));
            }
            else
            {
                await navigation.PushAsyncSingle(pageFactory.CreatePage<FirmwareUpdateOfflinePage, FirmwareUpdateViewModel>(this));
            }
        }

        private void StartUpdate()
        {
            // A Usb connection selects the Cecilia updater; any other connection type selects the
            // X8 updater.
            firmwareUpdateService.SetFirmwareUpdater(connectivity.ConnectionType == ConnectionType.Usb
                ? ceciliaFirmwareUpdater
                : x8FirmwareUpdater);
            // Only devices whose Selected flag is set at this moment are updated; their ids are
            // taken into a list.
            firmwareUpdateService.StartFirmwareUpdate(firmwareUpdate, this,
                Devices.Where(device => device.Selected).Select(device => device.Id).ToList());
        }

        private async void FinishUpdate()
        {
            ceciliaFirmwareUpdater.ClearUpdateDone();
            State = FirmwareUpdateState.Idle;
            // The installed licence now hides this update, so the list is read again.
            firmwareStorage.PackagesUpdated();
            // Pops only when the update page is on top of the stack. Finishing with another page
            // on top, such as the offline one, leaves navigation as it is.
            if (navigation.NavigationStack.LastOrDefault() is FirmwareUpdatePage)
            {
                await navigation.PopAsync();
            }
        }
    }
}
