/*
 * Declares a single license entry: display text, a license count, select and info commands, and
 * flags for whether it is installed, installable, selected and has info available.
 */
using System.Windows.Input;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface ILicenseViewModel
    {
        string Name { get; }
        string Description { get; }
        int LicenseCount { get; }

        ICommand SelectedCommand { get; }
        ICommand InfoCommand { get; }

        bool IsInstalled { get; }
        bool IsInstallable { get; }
        bool IsSelected { get; }
        bool InfoAvailable { get; }
    }
}
