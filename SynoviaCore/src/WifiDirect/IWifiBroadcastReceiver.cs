/*
 * Publishes Wi-Fi and Wi-Fi Direct changes as separate events: overall Wi-Fi state, peer list
 * changes, P2P connection, P2P enablement and discovery state. Each event has its own argument
 * type, except peers-changed, which uses plain EventArgs.
 */
using System;

namespace Synovia.Core.WifiDirect
{
    public interface IWifiBroadcastReceiver
    {
        event EventHandler<WifiStateChangedEventArgs> OnWifiStateChanged;
        event EventHandler<EventArgs> OnWifiP2PPeersChanged;
        event EventHandler<WifiP2PConnectionStateChangedEventArgs> OnWifiP2PConnectionChanged;
        event EventHandler<WifiP2PStateChangedEventArgs> OnWifiP2PStateChanged;
        event EventHandler<WifiP2PDiscoveryChangedEventArgs> OnWifiP2PDiscoveryChanged;
    }
}
