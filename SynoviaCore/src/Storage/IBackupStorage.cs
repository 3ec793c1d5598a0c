/*
 * Backup store that exposes a DynamicData observable list. Adding a backup returns the created
 * IBackup, removal reports success as a bool, and clearing is asynchronous.
 */
using DynamicData;
using Synovia.MaintenanceTool.ViewModels;
using System.Threading.Tasks;

namespace Synovia.Core.Storage
{
    public interface IBackupStorage
    {
        IObservableList<IBackup> Backups { get; }
        Task<IBackup> AddBackupAsync(string name, BackupData data, string majorVersion, int powerSourceSize);
        Task<bool> RemoveBackupAsync(IBackup backup);
        Task ClearBackups();
    }
}
