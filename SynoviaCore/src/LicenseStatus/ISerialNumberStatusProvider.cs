/*
 * Exposes a three-state serial number status. Unknown comes first, so it is 0 and the default
 * value.
 */
namespace Synovia.Core.LicenseStatus
{
    public enum SerialNumberStatus
    {
        Unknown,
        Ok,
        Tampered
    }

    public interface ISerialNumberStatusProvider
    {
        SerialNumberStatus Status { get; }
    }
}
