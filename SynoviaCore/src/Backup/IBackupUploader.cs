/*
 * Sends backup data to the machine with progress reporting and tells whether the restore
 * succeeded.
 */
using System.Threading.Tasks;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.Core.Backup
{
    public interface IBackupUploader
    {
        Task<bool> UploadBackup(IBackupProgressListener listener, BackupData backupData);
    }
}
