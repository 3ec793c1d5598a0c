/*
 * Contract for a list of device view models, held in an ExtendedObservableCollection, with an
 * asynchronous Update that takes one IFirmwareUpdate.
 */
using Synovia.Core;
using Synovia.Core.FirmwareUpdate;
using System.Threading.Tasks;
using Synovia.Core.Downloader;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IDeviceListViewModel
    {
        ExtendedObservableCollection<IDeviceViewModel> Devices { get; }
        Task Update(IFirmwareUpdate firmwareUpdate);
    }
}
