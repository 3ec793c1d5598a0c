/*
 * View model contract for the backup list. It groups backup view models under string keys and
 * raises property change notifications. It also exposes the connected device's serial number,
 * major version and power source size, along with backup count and activity state and a command to
 * create a new backup.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Synovia.Core.Storage;
using System.Threading.Tasks;
using Synovia.Core.DeviceInfo;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IBackupsViewModel : INotifyPropertyChanged
    {
        ObservableCollection<Group<string, IBackupViewModel>> BackupsGrouped { get; }
        string SerialNumber { get; }

        string ConnectedDeviceMajorVersion { get; set; }
        int ConnectedDevicePowerSourceSize { get; set; }

        bool WeldingSystemConnected { get; }
        int BackupCount { get; set; }
        bool IsBackupActive { get; set; }

        ICommand NewBackupCommand { get; }

        Task<string> GetRequiredDeviceInfo();
        /// <summary>
        /// Despite its name this is a plain method rather than an ICommand, and it takes both the
        /// IBackup and the view model shown for it.
        /// </summary>
        void DeleteBackupCommand(IBackup backup, IBackupViewModel viewModel);
    }
}
