using Android.Net.Wifi.P2p;
using Synovia.Core.Connectivity;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// A machine seen as a WiFi P2P peer; its name is the machine's serial number.
    /// </summary>
    public class ConnectibleDevice : IConnectibleDevice
    {
        public ConnectibleDevice(WifiP2pDevice device)
        {
            Name = device.DeviceName;
            Address = device.DeviceAddress;
            SignalStrength = device.Status == WifiP2pDeviceState.Unavailable ? SignalStrength.None
                : device.Status == WifiP2pDeviceState.Failed ? SignalStrength.Weak
                : SignalStrength.Good;
        }

        public string Name { get; }

        public string Address { get; }

        public ConnectionProtocol Version { get; set; } = ConnectionProtocol.Release;

        public SignalStrength SignalStrength { get; }
    }
}
