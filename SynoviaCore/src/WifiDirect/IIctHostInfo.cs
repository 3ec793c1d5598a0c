/*
 * Host identity as three strings: IP address, MAC address and name.
 */
namespace Synovia.Core.WifiDirect
{
    public interface IIctHostInfo
    {
        string IpAddress { get; }
        string MacAddress { get; }
        string Name { get; }
    }
}
