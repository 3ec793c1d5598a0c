/*
 * Produces backup data while reporting progress to the given listener.
 */
using System.Threading.Tasks;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.Core.Backup
{
    public interface IBackupCreator
    {
        Task<BackupData> CreateBackup(IBackupProgressListener listener);
    }
}
