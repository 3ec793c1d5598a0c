/*
 * View model contract for a single backup: read-only descriptive data plus the underlying
 * BackupData, an IsInstallable flag that callers can set, and restore and info commands for the
 * view to bind to.
 */
using System;
using System.Windows.Input;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Storage;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IBackupViewModel
    {
        string Name { get; }
        DateTime Date { get; }
        string BackupMajorVersion { get; }
        int PowerSourceSize { get; }

        bool IsInstallable { get; set; }

        ICommand RestoreCommand { get; }
        ICommand InfoCommand { get; }
        BackupData BackupData { get; }
    }
}
