/*
 * Presents one entry of a firmware update package for display: the device type as a symbol and a
 * translated model name, plus the software and file-system versions, all read from the wrapped
 * update on each access.
 */
using Synovia.Core.LicenseData;
using Synovia.Core.Localization;
using Synovia.Core.DeviceInfo;
using System;
using Synovia.Core.FirmwareUpdate;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class DeviceUpdateViewModel
    {
        private readonly IDeviceUpdate deviceUpdate;
        private readonly ITranslationProvider translationProvider;

        public DeviceUpdateViewModel(IDeviceUpdate deviceUpdate, ITranslationProvider translationProvider)
        {
            this.deviceUpdate = deviceUpdate;
            this.translationProvider = translationProvider;
        }

        public string Symbol => DeviceViewModel.HemiDeviceTypeToSymbol(deviceUpdate.DeviceType);

        /// <summary>
        /// The enum member's name is the translation key.
        /// </summary>
        public string Model => translationProvider.Translate(deviceUpdate.DeviceType.ToString());

        public string Version => deviceUpdate.SwVersion;

        public string FSVersion => deviceUpdate.FSVersion;
    }
}
