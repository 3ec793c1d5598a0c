/*
 * Wi-Fi Direct connection contract: connect to a device with a PIN and report success as a bool,
 * disconnect or reset Wi-Fi, list devices and run peer discovery. State changes, disconnect
 * requests and requests for the GPS settings page are raised as events.
 */
using Synovia.Core.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// NotConnected comes first, so it is 0 and the default state.
    /// </summary>
    public enum WifiDirectConnectionState
    {
        NotConnected,
        Connecting,
        Connected
    }

    public interface IWifiDirectConnection
    {
        Task<bool> ConnectAsync(IConnectibleDevice device, string pin);
        void Disconnect();
        void ResetWifi();
        void DisconnectWifi();
        WifiDirectConnectionState ConnectionState { get; }
        IEnumerable<IConnectibleDevice> Devices { get; }
        event EventHandler<EventArgs> ConnectionStateChanged;
        event EventHandler<EventArgs> DisconnectRequested;
        event EventHandler<EventArgs> InvokeGpsSettingsPage;
        /// <summary>
        /// Settable flag stored by the implementation; nothing here says when it is read.
        /// </summary>
        bool ResumeAfterGpsEnabled { get; set; }
        void StartPeerDiscovery();
        void DiscoverPeers();
    }
}
