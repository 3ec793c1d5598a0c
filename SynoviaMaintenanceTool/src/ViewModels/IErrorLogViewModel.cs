/*
 * View model contract for an error log: a bindable list of error view models, an asynchronous
 * Refresh, a callback for a selected error, and an ActiveErrorDevice.
 */
using System.ComponentModel;
using Synovia.Core;
using System.Threading.Tasks;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IErrorLogViewModel : INotifyPropertyChanged
    {
        void OnErrorSelected(ErrorViewModel error);
        Task Refresh();

        ExtendedObservableCollection<ErrorViewModel> ErrorList { get; }
        IDeviceViewModel ActiveErrorDevice { get; }
    }
}
