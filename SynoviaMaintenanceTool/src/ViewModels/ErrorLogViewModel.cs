/*
 * Builds the error list for the devices currently in the device list and tracks the device of the
 * first active error. Refresh asks the log provider for those device ids, puts the monitor's
 * active errors first, then appends the log newest first, and posts the finished rows to ErrorList
 * in a single Reset. Refresh runs whenever the device collection changes. The active-error device
 * is recomputed whenever the monitor reports a change. Selecting a row opens a details dialog on a
 * task from the task factory.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Synovia.Core;
using Synovia.Core.ErrorLog;
using Synovia.Core.Localization;
using Synovia.Core.Tasks;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// The error log of the device list's devices, newest first, with the active errors on top,
    /// and the device with an active error.
    /// </summary>
    public class ErrorLogViewModel : BaseViewModel, IErrorLogViewModel
    {
        private readonly IErrorLogProvider errorLogProvider;
        private readonly IErrorDescriptionProvider descriptionProvider;
        private readonly IActiveErrorMonitor activeErrorMonitor;
        private readonly IDeviceListViewModel deviceListViewModel;
        private readonly IDialogService dialogService;
        private readonly ITranslationProvider translationProvider;
        private readonly ITaskFactory taskFactory;
        private IDeviceViewModel activeErrorDevice;

        public ErrorLogViewModel(IErrorLogProvider errorLogProvider, IErrorDescriptionProvider descriptionProvider,
            IActiveErrorMonitor activeErrorMonitor, IDeviceListViewModel deviceListViewModel, IDialogService dialogService,
            ITranslationProvider translationProvider, ITaskFactory taskFactory)
        {
            this.errorLogProvider = errorLogProvider;
            this.descriptionProvider = descriptionProvider;
            this.activeErrorMonitor = activeErrorMonitor;
            this.deviceListViewModel = deviceListViewModel;
            this.dialogService = dialogService;
            this.translationProvider = translationProvider;
            this.taskFactory = taskFactory;
            activeErrorMonitor.ActiveErrorsChanged += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(UpdateActiveErrorDevice);
            deviceListViewModel.Devices.CollectionChanged += (sender, args) => Refresh().Forget();
        }

        public ExtendedObservableCollection<ErrorViewModel> ErrorList { get; } = new ExtendedObservableCollection<ErrorViewModel>();

        public IDeviceViewModel ActiveErrorDevice
        {
            get => activeErrorDevice;
            private set
            {
                activeErrorDevice = value;
                OnPropertyChanged();
            }
        }

        public async Task Refresh()
        {
            // ConfigureAwait(false) lets the rest of Refresh run off the calling thread. That is
            // why the ErrorList update at the end is posted through MainThreadRunner instead of
            // applied directly.
            var log = await errorLogProvider.GetErrorLogAsync(deviceListViewModel.Devices.Select(d => d.Id).ToList()).ConfigureAwait(false);
            // Active errors always get isActive true and displayDate false, and they come before
            // every log row.
            var rows = activeErrorMonitor.ActiveErrors.Select(e => new ErrorViewModel(e, descriptionProvider.GetErrorDescription(e.ErrorNumber), true, false)).ToList();
            // day holds the date of the previous log row, and a row gets DisplayDate when its date
            // differs. The first log row is always flagged, since null differs from any date.
            // Example: entries at 14:00 and 09:00 on one day and 18:00 the day before give true,
            // false, true.
            DateTime? day = null;
            foreach (var error in log.OrderByDescending(e => e.Timestamp))
            {
                rows.Add(new ErrorViewModel(error, descriptionProvider.GetErrorDescription(error.ErrorNumber), false, day != error.Timestamp.Date));
                day = error.Timestamp.Date;
            }
            MainThreadRunner.BeginInvokeOnMainThread(() => ErrorList.Reset(rows));
        }

        public void OnErrorSelected(ErrorViewModel error)
        {
            if (error == null)
            {
                return;
            }
            var description = error.Description;
            // Shows the device's Model when its id is in the device list; otherwise it falls back
            // to the raw DeviceId.
            string device = deviceListViewModel.Devices.FirstOrDefault(d => d.Id == error.Error.DeviceId)?.Model ?? error.Error.DeviceId;
            taskFactory.StartNew(() => dialogService.DisplayErrorDetailsDialog(error.Title, description?.Title, description?.Reason,
                description?.Repair, error.Error.UserId.ToString(), translationProvider.Translate(error.Severity.ToString()), device));
        }

        private void UpdateActiveErrorDevice()
        {
            // Only the first active error decides the device. The result is null when there are no
            // active errors or when that error's device is not in the list.
            var activeError = activeErrorMonitor.ActiveErrors.FirstOrDefault();
            ActiveErrorDevice = activeError == null ? null : deviceListViewModel.Devices.FirstOrDefault(d => d.Id == activeError.DeviceId);
        }
    }
}
