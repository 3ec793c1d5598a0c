/*
 * Describes a device that can be connected to, with the protocol variant to use and its signal
 * strength.
 */
namespace Synovia.Core.Connectivity
{
    public enum ConnectionProtocol
    {
        Development, Release
    }

    public interface IConnectibleDevice
    {
        string Name { get; }
        string Address { get; }
        ConnectionProtocol Version { get; set; }
        SignalStrength SignalStrength { get; }
    }
}
