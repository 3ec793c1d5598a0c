/*
 * A license read from a KBF file, with its product family, device type, data format, serial
 * number, description, file name and raw bytes.
 */
namespace Synovia.Core.Kbf
{
    public interface IKbfLicenseFile
    {
        ProductFamily ProductFamily { get; }

        DeviceType DeviceType { get; }

        DataFormat DataFormat { get; }

        string SerialNumber { get; }

        string Description { get; }

        string FileName { get; }

        byte[] LicenseData { get; }
    }
}
