/*
 * Drives WiFi Direct through WifiP2pManager on one channel bound to the main looper. Each
 * peers-changed broadcast triggers a peer request, and its result replaces the Devices list.
 * ConnectAsync joins a peer with a keypad WPS PIN, then waits for whichever comes first: a
 * connection-changed broadcast (whose flag becomes the result), a failed Connect call, or a
 * 20-second timeout. ConnectionState raises ConnectionStateChanged only on a real change. A drop
 * reported while no connect is pending sets the state to NotConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Locations;
using Android.Net.Wifi;
using Android.Net.Wifi.P2p;
using Android.OS;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.WifiDirect.Listeners;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// The phone's WiFi Direct link over WifiP2pManager: peer discovery, joining a machine's group
    /// with a WPS PIN, and leaving it.
    /// </summary>
    public class WifiDirectConnection : IWifiDirectConnection
    {
        private static readonly ILog Log = LogManager.GetLogger<WifiDirectConnection>();

        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);

        private readonly IContextProvider contextProvider;
        private readonly WifiP2pManager manager;
        private readonly WifiP2pManager.Channel channel;
        /// <summary>
        /// The list is replaced as a whole on each peer list and never changed in place, so a
        /// sequence already handed out through Devices keeps its old snapshot.
        /// </summary>
        private List<IConnectibleDevice> devices = new List<IConnectibleDevice>();
        private WifiDirectConnectionState connectionState;
        /// <summary>
        /// Holds the completion source of the connect in progress, if any; OnConnectionChanged
        /// completes it and clears it.
        /// </summary>
        private TaskCompletionSource<bool> pendingConnect;

        public WifiDirectConnection(IContextProvider contextProvider, IWifiBroadcastReceiver broadcastReceiver)
        {
            this.contextProvider = contextProvider;
            manager = (WifiP2pManager) contextProvider.Context.GetSystemService(Android.Content.Context.WifiP2pService);
            channel = manager.Initialize(contextProvider.Context, Looper.MainLooper, null);
            // The peer list arrives later, through OnPeersAvailable.
            broadcastReceiver.OnWifiP2PPeersChanged += (sender, args) =>
                manager.RequestPeers(channel, new PeerListListener(OnPeersAvailable));
            broadcastReceiver.OnWifiP2PConnectionChanged += OnConnectionChanged;
        }

        public WifiDirectConnectionState ConnectionState
        {
            get => connectionState;
            private set
            {
                if (connectionState != value)
                {
                    connectionState = value;
                    ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IEnumerable<IConnectibleDevice> Devices => devices;

        public bool ResumeAfterGpsEnabled { get; set; }

        public event EventHandler<EventArgs> ConnectionStateChanged;
        public event EventHandler<EventArgs> DisconnectRequested;
        public event EventHandler<EventArgs> InvokeGpsSettingsPage;

        /// <summary>
        /// Discovery needs location: without it the GPS settings are asked for, and discovery
        /// starts again on resume.
        /// </summary>
        public void StartPeerDiscovery()
        {
            var locationManager = (LocationManager) contextProvider.Context.GetSystemService(Android.Content.Context.LocationService);
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                Log.Debug("Location is off, asking for the GPS settings");
                ResumeAfterGpsEnabled = true;
                InvokeGpsSettingsPage?.Invoke(this, EventArgs.Empty);
                return;
            }
            DiscoverPeers();
        }

        public void DiscoverPeers()
        {
            // Success needs no handling here, because found peers arrive through the peers-changed
            // broadcast; a failure is only logged.
            manager.DiscoverPeers(channel, new ActionListener(reason => Log.Debug($"Peer discovery failed: {reason}")));
        }

        public async Task<bool> ConnectAsync(IConnectibleDevice device, string pin)
        {
            Log.Debug($"Connecting to {device.Name} ({device.Address})");
            var config = new WifiP2pConfig { DeviceAddress = device.Address };
            config.Wps.Setup = WpsInfo.Keypad;
            config.Wps.Pin = pin;
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the broadcast or timeout callback that completes the source.
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingConnect = connected;
            ConnectionState = WifiDirectConnectionState.Connecting;
            // Only a failure completes the wait here; OnSuccess means the request was accepted,
            // not that the group was joined.
            manager.Connect(channel, config, new ActionListener(reason => connected.TrySetResult(false)));
            using (var timeout = new CancellationTokenSource(ConnectTimeout))
            using (timeout.Token.Register(() => connected.TrySetResult(false)))
            {
                bool success = await connected.Task.ConfigureAwait(false);
                ConnectionState = success ? WifiDirectConnectionState.Connected : WifiDirectConnectionState.NotConnected;
                return success;
            }
        }

        public void Disconnect()
        {
            // Subscribers hear of the disconnect before the group is removed.
            DisconnectRequested?.Invoke(this, EventArgs.Empty);
            manager.RemoveGroup(channel, null);
            // The state is set at once, without waiting for the disconnection broadcast.
            ConnectionState = WifiDirectConnectionState.NotConnected;
        }

        public void DisconnectWifi()
        {
            WifiManager.Disconnect();
        }

        public void ResetWifi()
        {
            Log.Debug("Resetting WiFi");
            WifiManager.SetWifiEnabled(false);
            WifiManager.SetWifiEnabled(true);
        }

        private WifiManager WifiManager => (WifiManager) contextProvider.Context.GetSystemService(Android.Content.Context.WifiService);

        private void OnPeersAvailable(WifiP2pDeviceList peers)
        {
            // Each peer becomes a ConnectibleDevice whose signal strength comes from its P2P
            // status.
            devices = peers.DeviceList.Select(peer => (IConnectibleDevice) new ConnectibleDevice(peer)).ToList();
        }

        private void OnConnectionChanged(object sender, WifiP2PConnectionStateChangedEventArgs args)
        {
            // After a timeout or failure, pendingConnect still holds the finished source.
            // TrySetResult on it returns false, so a later broadcast falls through to normal
            // handling.
            if (pendingConnect != null && pendingConnect.TrySetResult(args.Connected))
            {
                pendingConnect = null;
                return;
            }
            // A connected broadcast with no pending connect leaves the state unchanged; only drops
            // are applied here.
            if (!args.Connected)
            {
                ConnectionState = WifiDirectConnectionState.NotConnected;
            }
        }

        /// <summary>
        /// Adapts a failure callback to Java's IActionListener; success is ignored.
        /// </summary>
        private class ActionListener : Java.Lang.Object, WifiP2pManager.IActionListener
        {
            private readonly Action<WifiP2pFailureReason> onFailure;

            public ActionListener(Action<WifiP2pFailureReason> onFailure)
            {
                this.onFailure = onFailure;
            }

            public void OnSuccess()
            {
            }

            public void OnFailure(WifiP2pFailureReason reason)
            {
                onFailure(reason);
            }
        }
    }
}
