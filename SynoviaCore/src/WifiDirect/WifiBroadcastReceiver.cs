/*
 * Translates Android's WiFi and WiFi P2P broadcasts into typed C# events, reducing each intent to
 * the single flag or state its subscribers need. An action handled in OnReceive is only delivered
 * if CreateIntentFilter lists it, so that filter belongs with the receiver's registration.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Net.Wifi.P2p;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// Turns the WiFi and WiFi P2P broadcasts into events.
    /// </summary>
    public class WifiBroadcastReceiver : BroadcastReceiver, IWifiBroadcastReceiver
    {
        public event EventHandler<WifiStateChangedEventArgs> OnWifiStateChanged;
        public event EventHandler<EventArgs> OnWifiP2PPeersChanged;
        public event EventHandler<WifiP2PConnectionStateChangedEventArgs> OnWifiP2PConnectionChanged;
        public event EventHandler<WifiP2PStateChangedEventArgs> OnWifiP2PStateChanged;
        public event EventHandler<WifiP2PDiscoveryChangedEventArgs> OnWifiP2PDiscoveryChanged;

        /// <summary>
        /// The actions this receiver is registered for.
        /// </summary>
        public static IntentFilter CreateIntentFilter()
        {
            var filter = new IntentFilter();
            filter.AddAction(WifiManager.WifiStateChangedAction);
            filter.AddAction(WifiP2pManager.WifiP2pStateChangedAction);
            filter.AddAction(WifiP2pManager.WifiP2pPeersChangedAction);
            filter.AddAction(WifiP2pManager.WifiP2pConnectionChangedAction);
            filter.AddAction(WifiP2pManager.WifiP2pDiscoveryChangedAction);
            return filter;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Actions not listed below are ignored without raising any event.
            switch (intent.Action)
            {
                case WifiManager.WifiStateChangedAction:
                    OnWifiStateChanged?.Invoke(this, new WifiStateChangedEventArgs(
                        intent.GetIntExtra(WifiManager.ExtraWifiState, 0) == (int) WifiState.Enabled));
                    break;
                case WifiP2pManager.WifiP2pStateChangedAction:
                    OnWifiP2PStateChanged?.Invoke(this, new WifiP2PStateChangedEventArgs(
                        intent.GetIntExtra(WifiP2pManager.ExtraWifiState, 0) == WifiP2pManager.WifiP2pStateEnabled));
                    break;
                case WifiP2pManager.WifiP2pPeersChangedAction:
                    OnWifiP2PPeersChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case WifiP2pManager.WifiP2pConnectionChangedAction:
                    var networkInfo = intent.GetParcelableExtra(WifiP2pManager.ExtraNetworkInfo) as NetworkInfo;
                    // A missing extra, or one that is not a NetworkInfo, leaves networkInfo null,
                    // and the == true comparison then reports not connected.
                    OnWifiP2PConnectionChanged?.Invoke(this, new WifiP2PConnectionStateChangedEventArgs(networkInfo?.IsConnected == true));
                    break;
                case WifiP2pManager.WifiP2pDiscoveryChangedAction:
                    // Started maps to Enabled and stopped maps to Disabled. Any other value,
                    // including the 0 of a missing extra, maps to Unknown.
                    int state = intent.GetIntExtra(WifiP2pManager.ExtraDiscoveryState, 0);
                    OnWifiP2PDiscoveryChanged?.Invoke(this, new WifiP2PDiscoveryChangedEventArgs(
                        state == WifiP2pManager.WifiP2pDiscoveryStarted ? WifiP2PDiscoveryState.Enabled
                        : state == WifiP2pManager.WifiP2pDiscoveryStopped ? WifiP2PDiscoveryState.Disabled
                        : WifiP2PDiscoveryState.Unknown));
                    break;
            }
        }
    }
}
