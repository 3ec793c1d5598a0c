/*
 * Event payloads for changes of WiFi, WiFi Direct, connection and discovery state. Each holds one
 * value, which its constructor sets and which cannot change afterwards.
 */
using System;

namespace Synovia.Core.WifiDirect
{
    public class WifiStateChangedEventArgs : EventArgs
    {
        public WifiStateChangedEventArgs(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    public class WifiP2PStateChangedEventArgs : EventArgs
    {
        public WifiP2PStateChangedEventArgs(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    public class WifiP2PConnectionStateChangedEventArgs : EventArgs
    {
        public WifiP2PConnectionStateChangedEventArgs(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }

    /// <summary>
    /// Carries the discovery state as an enum value rather than a flag, unlike the other payloads
    /// here.
    /// </summary>
    public class WifiP2PDiscoveryChangedEventArgs : EventArgs
    {
        public WifiP2PDiscoveryChangedEventArgs(WifiP2PDiscoveryState state)
        {
            State = state;
        }

        public WifiP2PDiscoveryState State { get; }
    }
}
