/*
 * One device file read from a KBF package: its product family, device type, file type and data
 * format, id, price class, name and version texts, item code, file name and raw bytes.
 */
namespace Synovia.Core.Kbf
{
    /// <summary>
    ///     KBF device types.
    /// </summary>
    public interface IKbfDeviceFile
    {
        ProductFamily ProductFamily { get; }

        DeviceType DeviceType { get; }

        FileType FileType { get; }

        uint FileID { get; }

        PriceClass PriceClass { get; }

        DataFormat DataFormat { get; }

        string Name { get; }

        string Version { get; }

        string VersionInfo { get; }

        string ItemCode { get; }

        string FileName { get; }

        byte[] Data { get; }
    }
}
