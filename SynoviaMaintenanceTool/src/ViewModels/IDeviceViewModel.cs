/*
 * View model contract for one device in a firmware update. It holds fixed identity data, a
 * settable new version, a selection flag and a DeviceUpdateState. It also exposes read-only
 * progress and display values, and raises change notifications for binding.
 */
using System.ComponentModel;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate;
using Synovia.MaintenanceTool.Controls;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IDeviceViewModel : INotifyPropertyChanged
    {
        string Id { get; }
        int SubSystemId { get; }
        string Model { get; }
        string Serial { get; }
        string OldVersion { get; }

        HemiDeviceType DeviceType { get; }

        string NewVersion { get; set; }

        bool Selected { get; set; }

        DeviceUpdateState DeviceUpdateState { get; set; }

        double UpdateProgress { get; }
        string Symbol { get; }
        bool WirelessConnection { get; }
        string NewFileSystemVersion { get; }

        /// <summary>
        /// UpdateProgress has no setter here, so this is the only member of the interface that
        /// takes a progress value, and it arrives together with an UpdateTargetStatus.
        /// </summary>
        void UpdateDeviceUpdateState(UpdateTargetStatus status, double progress);
    }
}
