/*
 * Wraps one stored backup for the backups list, passing its data through read-only and turning
 * taps into calls back to its owner. The owner supplies the restore and info actions and sets
 * IsInstallable whenever it rebuilds the list.
 */
using System;
using System.Windows.Input;
using Synovia.Core.Storage;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// One stored backup: tapping it restores it when it fits the connected machine; its info
    /// dialog offers restore, delete or close.
    /// </summary>
    public class BackupViewModel : BaseViewModel, IBackupViewModel
    {
        private readonly IBackup backup;
        private bool isInstallable;

        public BackupViewModel(IBackup backup, Action<IBackupViewModel> restore, Action<IBackupViewModel> showInfo)
        {
            this.backup = backup;
            // A tap on a backup that doesn't fit the connected machine opens its info instead of
            // restoring.
            RestoreCommand = new Command(() =>
            {
                if (IsInstallable)
                {
                    restore(this);
                }
                else
                {
                    showInfo(this);
                }
            });
            InfoCommand = new Command(() => showInfo(this));
        }

        public IBackup Backup => backup;

        public string Name => backup.Name;

        public DateTime Date => backup.Date;

        public string BackupMajorVersion => backup.MajorVersion;

        public int PowerSourceSize => backup.PowerSourceSize;

        public BackupData BackupData => backup.BackupData;

        public bool IsInstallable
        {
            get => isInstallable;
            set
            {
                // Raises the change on every set, even when the value is the same.
                isInstallable = value;
                OnPropertyChanged();
            }
        }

        public ICommand RestoreCommand { get; }

        public ICommand InfoCommand { get; }
    }
}
