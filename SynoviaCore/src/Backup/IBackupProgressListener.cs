/*
 * Receives backup state changes together with a progress percentage.
 */
namespace Synovia.Core.Backup
{
    public interface IBackupProgressListener
    {
        void Report(BackupState state, int progress);
    }
}
