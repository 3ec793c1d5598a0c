/*
 * Backup states reported to progress listeners together with a percentage.
 */
namespace Synovia.Core.Backup
{
    public enum BackupState
    {
        InProgress,
        Completed,
        Error,
        Ready
    }
}
