/*
 * Drives the backups screen: lists stored backups newest first, takes a new backup with a progress
 * dialog and a name prompt, and restores or deletes stored ones. The list is rebuilt on every
 * storage or connection change, marking each entry installable against the connected machine's
 * major version and power source size, which GetRequiredDeviceInfo reads and caches. Work runs off
 * the UI thread, so changes to the bound list and the busy flag are posted back through
 * MainThreadRunner.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Logging;
using DynamicData;
using Synovia.Core.Backup;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// The backups screen: takes, names and stores backups of the connected machine, and restores
    /// a stored one when it fits the machine (same major version and power source size).
    /// </summary>
    public class BackupsViewModel : BaseViewModel, IBackupsViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<BackupsViewModel>();

        private readonly IBackupStorage backupStorage;
        private readonly IBackupCreator backupCreator;
        private readonly IBackupUploader backupUploader;
        private readonly IDeviceInfoProvider deviceInfoProvider;
        private readonly IDialogService dialogService;
        private readonly IConnectivity connectivity;
        private readonly ITranslationProvider translationProvider;
        private int backupCount;
        private bool isBackupActive;

        public BackupsViewModel(IBackupStorage backupStorage, IBackupCreator backupCreator, IBackupUploader backupUploader,
            IDeviceInfoProvider deviceInfoProvider, IDialogService dialogService, IConnectivity connectivity,
            ITranslationProvider translationProvider)
        {
            this.backupStorage = backupStorage;
            this.backupCreator = backupCreator;
            this.backupUploader = backupUploader;
            this.deviceInfoProvider = deviceInfoProvider;
            this.dialogService = dialogService;
            this.connectivity = connectivity;
            this.translationProvider = translationProvider;
            // The command is disabled while IsBackupActive is true, so a second tap can't start a
            // parallel backup.
            NewBackupCommand = new Command(() => TakeBackupAsync().Forget(), () => !IsBackupActive);
            // Storage and connection changes can arrive on any thread, while BackupsGrouped is
            // bound to the page, so each rebuild is posted to the UI thread.
            backupStorage.Backups.Connect().Subscribe(changes => MainThreadRunner.BeginInvokeOnMainThread(Rebuild));
            connectivity.ConnectionStateChanged += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(Rebuild);
        }

        public ObservableCollection<Group<string, IBackupViewModel>> BackupsGrouped { get; } =
            new ObservableCollection<Group<string, IBackupViewModel>>();

        public string SerialNumber => connectivity.SerialNumber;

        public string ConnectedDeviceMajorVersion { get; set; }

        public int ConnectedDevicePowerSourceSize { get; set; }

        public bool WeldingSystemConnected => connectivity.ConnectionState == ConnectionState.Connected;

        public int BackupCount
        {
            get => backupCount;
            set
            {
                backupCount = value;
                OnPropertyChanged();
            }
        }

        public bool IsBackupActive
        {
            get => isBackupActive;
            set
            {
                isBackupActive = value;
                OnPropertyChanged();
                ((Command) NewBackupCommand).ChangeCanExecute();
            }
        }

        public ICommand NewBackupCommand { get; }

        /// <summary>
        /// The connected machine's major version (of its power source) and its power source size.
        /// </summary>
        public async Task<string> GetRequiredDeviceInfo()
        {
            try
            {
                // The power source is the first device of that type; with no device info or no
                // power source, the version becomes null.
                var powerSource = (await deviceInfoProvider.GetDeviceInfoAsync().ConfigureAwait(false))?
                    .FirstOrDefault(device => device.DeviceType == HemiDeviceType.PowerSource);
                // Keeps the text before the first dot, e.g. 3.12.4 gives 3.
                ConnectedDeviceMajorVersion = powerSource?.ApplicationSwVersion?.Split('.')[0];
            }
            catch (DeviceInfoException exception)
            {
                // On this error the major version keeps its earlier value, and the power source
                // size is still read below; other exceptions reach the caller.
                Log.Warn($"Failed to read the device info: {exception.Message}");
            }
            ConnectedDevicePowerSourceSize = await deviceInfoProvider.GetInstalledPowerSource().ConfigureAwait(false);
            // Rebuild re-evaluates IsInstallable with the new values; it is posted because
            // ConfigureAwait(false) may have left the UI thread.
            MainThreadRunner.BeginInvokeOnMainThread(Rebuild);
            return ConnectedDeviceMajorVersion;
        }

        public void DeleteBackupCommand(IBackup backup, IBackupViewModel viewModel)
        {
            // Not awaited; the list updates through the storage subscription once the backup is
            // gone.
            backupStorage.RemoveBackupAsync(backup).Forget();
        }

        private async Task TakeBackupAsync()
        {
            // Set before the first await, so the command is disabled at once; the finally block
            // clears it on the UI thread on every exit, including an empty name or an exception.
            IsBackupActive = true;
            try
            {
                var progress = new BehaviorSubject<int>(0);
                dialogService.DisplayProgressBarDialog(translationProvider.Translate("CreateBackup"),
                    translationProvider.Translate("OperationOngoing"), progress);
                BackupData backup = null;
                try
                {
                    backup = await backupCreator.CreateBackup(new ProgressListener(progress)).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Log.Warn($"Taking the backup failed: {exception.Message}");
                }
                // The progress stream completes on both outcomes, before any result dialog.
                progress.OnCompleted();
                if (backup == null)
                {
                    ShowResult(false);
                    return;
                }
                string name = await dialogService.DisplayTextInputDialog(translationProvider.Translate("BackupName")).ConfigureAwait(false);
                if (string.IsNullOrEmpty(name))
                {
                    // An empty or null name drops the backup just taken without storing it or
                    // showing a result.
                    return;
                }
                // The cached version is used when present; otherwise GetRequiredDeviceInfo reads
                // it and also refreshes the power source size stored with the backup.
                string majorVersion = ConnectedDeviceMajorVersion ?? await GetRequiredDeviceInfo().ConfigureAwait(false);
                await backupStorage.AddBackupAsync(name, backup, majorVersion, ConnectedDevicePowerSourceSize).ConfigureAwait(false);
            }
            finally
            {
                MainThreadRunner.BeginInvokeOnMainThread(() => IsBackupActive = false);
            }
        }

        private void Restore(IBackupViewModel backup)
        {
            RestoreAsync(backup).Forget();
        }

        private async Task RestoreAsync(IBackupViewModel backup)
        {
            var progress = new BehaviorSubject<int>(0);
            dialogService.DisplayProgressBarDialog(translationProvider.Translate("Restore"), backup.Name, progress);
            // The uploader's true or false decides which result dialog follows.
            bool restored = await backupUploader.UploadBackup(new ProgressListener(progress), backup.BackupData).ConfigureAwait(false);
            progress.OnCompleted();
            ShowResult(restored);
        }

        /// <summary>
        /// The info dialog: restore (when the backup fits), delete, or close.
        /// </summary>
        private void ShowInfo(IBackupViewModel backup)
        {
            // The info dialog returns the user's choice synchronously, so it runs on a pool thread
            // and the caller is not held up.
            Task.Run(() =>
            {
                switch (dialogService.DisplayBackupInfoDialog(backup.BackupData, backup.Name, connectivity, backup.BackupMajorVersion,
                    backup.PowerSourceSize, !backup.IsInstallable))
                {
                    case UserAction.Restore:
                        Restore(backup);
                        break;
                    case UserAction.Delete:
                        // The cast holds because Rebuild gives ShowInfo only BackupViewModel
                        // instances; any other choice, such as close, does nothing.
                        DeleteBackupCommand(((BackupViewModel) backup).Backup, backup);
                        break;
                }
            }).Forget();
        }

        private void ShowResult(bool success)
        {
            Task.Run(() => dialogService.DisplayDialog(new DialogSettings
            {
                Title = translationProvider.Translate(success ? "OperationReady" : "OperationFailed"),
                PositiveButtonText = translationProvider.Translate("Close"),
                DialogStyle = success ? DialogStyle.Normal : DialogStyle.Error
            })).Forget();
        }

        private void Rebuild()
        {
            // Example: connected, with version 3 and size 400 read from the machine, a backup
            // stored with 3 and 400 is installable, one with 2 and 400 is not, and none are while
            // disconnected.
            var backups = backupStorage.Backups.Items.OrderByDescending(b => b.Date).Select(b => new BackupViewModel(b, Restore, ShowInfo)
            {
                IsInstallable = WeldingSystemConnected && b.MajorVersion == ConnectedDeviceMajorVersion &&
                                b.PowerSourceSize == ConnectedDevicePowerSourceSize
            }).ToList();
            BackupsGrouped.Clear();
            // A group headed Separator with no items sits above the group that holds the backups.
            BackupsGrouped.Add(new Group<string, IBackupViewModel>("Separator"));
            BackupsGrouped.Add(new Group<string, IBackupViewModel>(translationProvider.Translate("BackupsPageTitle"), backups));
            BackupCount = backups.Count;
            // These two are computed from connectivity and have no setters, so their change is
            // raised here.
            OnPropertyChanged(nameof(WeldingSystemConnected));
            OnPropertyChanged(nameof(SerialNumber));
        }

        /// <summary>
        /// Hands the backup progress to the progress bar dialog.
        /// </summary>
        private class ProgressListener : IBackupProgressListener
        {
            private readonly IObserver<int> progress;

            public ProgressListener(IObserver<int> progress)
            {
                this.progress = progress;
            }

            public void Report(BackupState state, int progress)
            {
                // The backup state is not used; only the number reaches the dialog.
                this.progress.OnNext(progress);
            }
        }
    }
}
