/*
 * Immutable host info of a machine: its IP address, MAC address and name, as read from the host
 * info JSON.
 */
namespace Synovia.Core.WifiDirect
{
    public class IctHostInfo : IIctHostInfo
    {
        public IctHostInfo(string ipAddress, string macAddress, string name)
        {
            IpAddress = ipAddress;
            MacAddress = macAddress;
            Name = name;
        }

        public string IpAddress { get; }

        public string MacAddress { get; }

        public string Name { get; }
    }
}
