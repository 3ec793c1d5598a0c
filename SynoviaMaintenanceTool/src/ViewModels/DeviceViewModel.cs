/*
 * Presents one device of the connected welding system and works out what a chosen firmware update
 * would do to it. Setting NewVersion or NewFileSystemVersion runs StateFor against the installed
 * version, giving not supported, no update, update or downgrade, and NewVersion also preselects
 * the device when a change is due. While the update runs, UpdateDeviceUpdateState maps the
 * machine's per-target status onto the same states and a 0 to 1 progress, which the file system
 * state mirrors when a file system version was chosen.
 */
using System;
using System.Linq;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Localization;
using Synovia.MaintenanceTool.Controls;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// One device of the connected welding system in the device list: its versions and, while a
    /// firmware update is chosen, the new versions and the state of its update.
    /// </summary>
    public class DeviceViewModel : BaseViewModel, IDeviceViewModel
    {
        private readonly IDeviceInfo deviceInfo;
        private readonly ITranslationProvider translationProvider;
        private readonly IIctInfo ictInfo;
        private readonly IConnectivity connectivity;
        private string newVersion;
        private string newFileSystemVersion;
        private bool selected;
        private DeviceUpdateState deviceUpdateState;
        private DeviceUpdateState fileSystemUpdateState;
        private double updateProgress;

        public DeviceViewModel(IDeviceInfo deviceInfo, ITranslationProvider translationProvider, IIctInfo ictInfo, IConnectivity connectivity)
        {
            this.deviceInfo = deviceInfo;
            this.translationProvider = translationProvider;
            this.ictInfo = ictInfo;
            this.connectivity = connectivity;
            // Support depends on the connection type and the ICT's list at construction; until
            // NewVersion is set the state is NoUpdate or UpdateNotSupported.
            deviceUpdateState = UpdateSupported ? DeviceUpdateState.NoUpdate : DeviceUpdateState.UpdateNotSupported;
        }

        /// <summary>
        /// The symbol-font glyph of a device type: the connectivity unit shows the WiFi symbol,
        /// every other device the welding system symbol.
        /// </summary>
        public static string HemiDeviceTypeToSymbol(HemiDeviceType deviceType)
        {
            return deviceType == HemiDeviceType.ConnectivityDevice ? "Ā" : "¡";
        }

        public string Id => deviceInfo.Id;

        /// <summary>
        /// A missing or non-numeric subsystem gives 0.
        /// </summary>
        public int SubSystemId => int.TryParse(deviceInfo.SubSystem, out int id) ? id : 0;

        /// <summary>
        /// Without a model name the device type's enum name is used as the translation key.
        /// </summary>
        public string Model => string.IsNullOrEmpty(deviceInfo.DeviceModel) ? translationProvider.Translate(DeviceType.ToString()) : deviceInfo.DeviceModel;

        public string Serial => deviceInfo.SerialNumber;

        public string OldVersion => deviceInfo.ApplicationSwVersion;

        /// <summary>
        /// Null becomes empty so StateFor compares a chosen file system version against empty text.
        /// </summary>
        public string OldFilesystem => deviceInfo.FileSystemVersion ?? string.Empty;

        public HemiDeviceType DeviceType => deviceInfo.DeviceType;

        public string Symbol => HemiDeviceTypeToSymbol(DeviceType);

        public bool WirelessConnection => deviceInfo.WirelessConnection;

        /// <summary>
        /// Over USB every device takes updates; over WiFi Direct the types the ICT supports.
        /// </summary>
        private bool UpdateSupported => connectivity.ConnectionType == ConnectionType.Usb || ictInfo.SupportedDeviceTypes.Contains(DeviceType);

        /// <summary>
        /// Setting the version an update brings decides whether the device is updated, downgraded
        /// or left as it is.
        /// </summary>
        public string NewVersion
        {
            get => newVersion;
            set
            {
                newVersion = value;
                OnPropertyChanged();
                DeviceUpdateState = StateFor(OldVersion, value);
                // Setting NewVersion overrides any earlier choice: e.g. installed 2.1.0 and new
                // 2.0.5 gives a downgrade and selects the device, while new 2.1.0 gives NoUpdate
                // and clears the selection.
                Selected = DeviceUpdateState == DeviceUpdateState.UpdateAvailable || DeviceUpdateState == DeviceUpdateState.UpdateAvailableDowngrading;
            }
        }

        public string NewFileSystemVersion
        {
            get => newFileSystemVersion;
            set
            {
                newFileSystemVersion = value;
                OnPropertyChanged();
                // The file system version never changes Selected.
                FileSystemUpdateState = StateFor(OldFilesystem, value);
            }
        }

        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                OnPropertyChanged();
            }
        }

        public DeviceUpdateState DeviceUpdateState
        {
            get => deviceUpdateState;
            set
            {
                deviceUpdateState = value;
                OnPropertyChanged();
            }
        }

        public DeviceUpdateState FileSystemUpdateState
        {
            get => fileSystemUpdateState;
            private set
            {
                fileSystemUpdateState = value;
                OnPropertyChanged();
            }
        }

        public double UpdateProgress
        {
            get => updateProgress;
            private set
            {
                updateProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The machine's update steps: under way, ready (the new version is on the device) or
        /// failed. Progress is in percent.
        /// </summary>
        public void UpdateDeviceUpdateState(UpdateTargetStatus status, double progress)
        {
            switch (status)
            {
                case UpdateTargetStatus.NoDevice:
                // These targets take no part, so their state and progress stay as they are.
                case UpdateTargetStatus.NotSelected:
                    return;
                case UpdateTargetStatus.UpdateReady:
                case UpdateTargetStatus.UpdateVerified:
                    DeviceUpdateState = DeviceUpdateState.UpdateReady;
                    // Progress is a fraction from 0 to 1 here, although the input is in percent.
                    UpdateProgress = 1.0;
                    break;
                case UpdateTargetStatus.UpdateFailed:
                    // A failure keeps the last progress value.
                    DeviceUpdateState = DeviceUpdateState.UpdateFailed;
                    break;
                default:
                    DeviceUpdateState = DeviceUpdateState.UpdateInProgress;
                    // Example: 45 percent becomes 0.45.
                    UpdateProgress = progress / 100.0;
                    break;
            }
            // With no file system version chosen, the file system state is left alone.
            if (!string.IsNullOrEmpty(NewFileSystemVersion))
            {
                FileSystemUpdateState = DeviceUpdateState;
            }
        }

        private DeviceUpdateState StateFor(string currentVersion, string updateVersion)
        {
            if (!UpdateSupported)
            {
                return DeviceUpdateState.UpdateNotSupported;
            }
            // An empty or null update version, or one equal to the installed text, means nothing
            // to do.
            if (string.IsNullOrEmpty(updateVersion) || updateVersion == currentVersion)
            {
                return DeviceUpdateState.NoUpdate;
            }
            // Versions are compared numerically when both parse as System.Version, so 10.0 beats
            // 9.5; otherwise ordinally, where 10.0 would sort before 9.5; a null current version
            // counts as empty.
            int comparison = Version.TryParse(updateVersion, out var update) && Version.TryParse(currentVersion, out var current)
                ? update.CompareTo(current)
                : string.CompareOrdinal(updateVersion, currentVersion ?? string.Empty);
            // Only a lower update version counts as a downgrade; a comparison of 0, such as 02.1
            // against 2.1, still counts as an update.
            return comparison < 0 ? DeviceUpdateState.UpdateAvailableDowngrading : DeviceUpdateState.UpdateAvailable;
        }
    }
}
