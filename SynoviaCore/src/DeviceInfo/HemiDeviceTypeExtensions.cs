/*
 * Maps the short device type codes from device info JSON to HemiDeviceType values through one
 * fixed lookup table.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Synovia.Core.DeviceInfo
{
    public static class HemiDeviceTypeExtensions
    {
        /// <summary>
        /// Uses the default case-sensitive string comparer, so codes must match exactly: "PS" maps
        /// to PowerSource but "ps" does not.
        /// </summary>
        private static readonly IDictionary<string, HemiDeviceType> DeviceTypeMapper =
            new Dictionary<string, HemiDeviceType>
            {
                { "CPAD", HemiDeviceType.SetupPanel },
                { "PS", HemiDeviceType.PowerSource },
                { "WF", HemiDeviceType.WireFeeder },
                { "BRC", HemiDeviceType.BusRemoteControl },
                { "WLRC", HemiDeviceType.WirelessRemoteControl },
                { "SF", HemiDeviceType.SubFeeder },
                { "WC", HemiDeviceType.WaterCooler },
                { "SC", HemiDeviceType.SubCooler },
                { "CON", HemiDeviceType.ConnectivityDevice },
                { "DB", HemiDeviceType.Database },
                { "RI", HemiDeviceType.RobotInterface },
                { "WP", HemiDeviceType.WeldingPanel },
                { "DCD", HemiDeviceType.DataCollectionDevice },
                { "DLI", HemiDeviceType.Dli },
                { "CFG", HemiDeviceType.ConfigurationDevice },
                { "FS", HemiDeviceType.FileSystem },
                { "CD", HemiDeviceType.CompactDevice },
                { "GRC", HemiDeviceType.GunRemoteControl },
                { "GEP", HemiDeviceType.GraphicEmbeddedPanel },
                { "MBP", HemiDeviceType.MembranePanel }
            };

        /// <summary>
        /// Returns Unknown for null or for any code missing from the table, for example "XYZ". The
        /// null check comes first because TryGetValue does not accept a null key.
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
