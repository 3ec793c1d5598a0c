/*
 * Discovery state of Wi-Fi Direct peers, with Unknown for anything neither enabled nor disabled.
 */
using Android.Net.Wifi.P2p;
using ByteBuffer = Java.Nio.ByteBuffer;

namespace Synovia.Core.WifiDirect
{
    public enum WifiP2PDiscoveryState
    {
        Enabled,
        Disabled,
        Unknown
    }
}
