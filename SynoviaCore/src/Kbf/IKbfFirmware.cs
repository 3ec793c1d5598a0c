/*
 * One firmware image read from a KBF package: its target product family, device type, firmware
 * type and memory type, price class, data format, MCU, name, version texts, item code, file name
 * and raw bytes.
 */
namespace Synovia.Core.Kbf
{
    /// <summary>
    ///     KBF firmware.
    /// </summary>
    public interface IKbfFirmware
    {
        ProductFamily ProductFamily { get; }

        DeviceType DeviceType { get; }

        FirmwareType FirmwareType { get; }

        MemoryType MemoryType { get; }

        PriceClass PriceClass { get; }

        DataFormat DataFormat { get; }

        string Mcu { get; }

        string Name { get; }

        string Version { get; }

        string VersionInfo { get; }

        string ItemCode { get; }

        string FileName { get; }

        byte[] Firmware { get; }
    }
}
