using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Synovia.Core.DeviceInfo
{
    /// <summary>
    /// Maps the device-type codes in device listings to HemiDeviceType.
    /// </summary>
    public static class HemiDeviceTypeExtensions
    {
        /// <summary>
        /// Keys are case-sensitive, so "ps" maps to Unknown.
        /// </summary>
        private static readonly IDictionary<string, HemiDeviceType> DeviceTypeMapper =
            new Dictionary<string, HemiDeviceType>
            {
                { "CPAD", HemiDeviceType.Cpad },
                { "PS", HemiDeviceType.PowerSource },
                { "WF", HemiDeviceType.WirefeederInverter },
                { "BRC", HemiDeviceType.BluetoothRemote },
                { "WLRC", HemiDeviceType.WirelessRemote },
                { "SF", HemiDeviceType.WireFeederInteAc },
                { "WC", HemiDeviceType.Waterchiller },
                { "SC", HemiDeviceType.SensorCaliper },
                { "CON", HemiDeviceType.ContactTip },
                { "DB", HemiDeviceType.DefectiveBatchService },
                { "RI", HemiDeviceType.RobotInterface },
                { "WP", HemiDeviceType.Process3Step },
                { "DCD", HemiDeviceType.DcDoctor },
                { "DLI", HemiDeviceType.DeviceIf },
                { "CFG", HemiDeviceType.Configuration },
                { "FS", HemiDeviceType.FileSystem },
                { "CD", HemiDeviceType.CloudDevice },
                { "GRC", HemiDeviceType.GasRegulator },
                { "GEP", HemiDeviceType.GasEnergySaver },
                { "MBP", HemiDeviceType.MultiprocessBurnback }
            };

        /// <summary>
        /// Null or unmapped codes return Unknown instead of throwing, so new device types don't
        /// break parsing.
        /// </summary>
        public static HemiDeviceType FromString(string value)
        {
            if (value == null || !DeviceTypeMapper.TryGetValue(value, out var deviceType))
            {
                return HemiDeviceType.Unknown;
            }
            return deviceType;
        }
    }
}
