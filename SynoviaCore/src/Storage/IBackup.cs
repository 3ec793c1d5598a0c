/*
 * One stored backup: its name, date, major version string, integer power source size, and the
 * BackupData payload from the view-model namespace.
 */
using Synovia.MaintenanceTool.ViewModels;
using System;

namespace Synovia.Core.Storage
{
    public interface IBackup
    {
        string Name { get; }
        DateTime Date { get; }
        string MajorVersion { get; }
        int PowerSourceSize { get; }
        BackupData BackupData { get; }
    }
}
