/*
 * Declares a view model that exposes firmware update entries grouped by a string key and raises
 * property-change notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IFirmwareUpdatesListViewModel : INotifyPropertyChanged
    {
        ObservableCollection<Group<string, FirmwareUpdateViewModel>> FirmwaresGrouped { get; }
    }
}
