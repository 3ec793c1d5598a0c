// Stand-in for Android.Net.Wifi, Android.Net.Wifi.P2p and Android.Locations of Mono.Android: only the
// members the project calls. Peers are offered by the host through WifiP2pManager.AddPeer.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(bool connected)
        {
            IsConnected = connected;
        }

        public bool IsConnected { get; }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Disabled = 1,
        Enabled = 3
    }

    public class WpsInfo : Java.Lang.Object
    {
        public const int Keypad = 2;

        public int Setup { get; set; }

        public string Pin { get; set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string WifiStateChangedAction = "android.net.wifi.WIFI_STATE_CHANGED";
        public const string ExtraWifiState = "wifi_state";

        internal static WifiManager Instance { get; } = new WifiManager();

        public bool IsWifiEnabled { get; private set; } = true;

        /// <summary>
        /// Leaves the current network, which ends a WiFi Direct group too.
        /// </summary>
        public bool Disconnect()
        {
            P2p.WifiP2pManager.Instance.EndGroup();
            return true;
        }

        /// <summary>
        /// Unlike Android, where apps targeting Android 10 or later get false and Wi-Fi stays as it
        /// was, this stub always switches Wi-Fi and returns true.
        /// </summary>
        public bool SetWifiEnabled(bool enabled)
        {
            if (!enabled)
            {
                Disconnect();
            }
            IsWifiEnabled = enabled;
            // Only the final state is broadcast, with no previous-state extra, whereas Android
            // also reports the Disabling or Enabling state first.
            var intent = new Intent(WifiStateChangedAction);
            intent.PutExtra(ExtraWifiState, (int) (enabled ? WifiState.Enabled : WifiState.Disabled));
            (Application.Context ?? new Context()).SendBroadcast(intent);
            return true;
        }
    }
}

namespace Android.Net.Wifi.P2p
{
    public enum WifiP2pFailureReason
    {
        Error = 0,
        Busy = 2
    }

    public enum WifiP2pDeviceState
    {
        Connected = 0,
        Invited = 1,
        Failed = 2,
        Available = 3,
        Unavailable = 4
    }

    /// <summary>
    /// Hook: a WiFi Direct peer that the host offers to the phone.
    /// </summary>
    public interface IWifiP2pPeer
    {
        string DeviceName { get; }

        string DeviceAddress { get; }

        /// <summary>
        /// Forms a group when the WPS PIN is right; sees the services the phone advertises (each
        /// a TXT record with its "type").
        /// </summary>
        bool Connect(string pin, IEnumerable<IDictionary<string, string>> phoneServices);

        void Disconnect();
    }

    public class WifiP2pDevice : Java.Lang.Object
    {
        public string DeviceName { get; set; }

        public string DeviceAddress { get; set; }

        public WifiP2pDeviceState Status { get; set; }
    }

    public class WifiP2pDeviceList : Java.Lang.Object
    {
        public ICollection<WifiP2pDevice> DeviceList { get; } = new List<WifiP2pDevice>();
    }

    public class WifiP2pConfig : Java.Lang.Object
    {
        public string DeviceAddress { get; set; }

        public WpsInfo Wps { get; } = new WpsInfo();
    }

    public class WifiP2pDnsSdServiceInfo : Java.Lang.Object
    {
        internal IDictionary<string, string> Record { get; private set; }

        public static WifiP2pDnsSdServiceInfo NewInstance(string instanceName, string serviceType, IDictionary<string, string> txtMap)
        {
            return new WifiP2pDnsSdServiceInfo
            {
                Record = new Dictionary<string, string>(txtMap) { ["instance"] = instanceName, ["type"] = serviceType }
            };
        }
    }

    public class WifiP2pManager : Java.Lang.Object
    {
        public const string WifiP2pStateChangedAction = "android.net.wifi.p2p.STATE_CHANGED";
        public const string WifiP2pPeersChangedAction = "android.net.wifi.p2p.PEERS_CHANGED";
        public const string WifiP2pConnectionChangedAction = "android.net.wifi.p2p.CONNECTION_STATE_CHANGE";
        public const string WifiP2pDiscoveryChangedAction = "android.net.wifi.p2p.DISCOVERY_STATE_CHANGE";
        public const string ExtraWifiState = "wifi_p2p_state";
        public const string ExtraNetworkInfo = "networkInfo";
        public const string ExtraDiscoveryState = "discoveryState";
        public const int WifiP2pStateEnabled = 2;
        public const int WifiP2pDiscoveryStopped = 1;
        public const int WifiP2pDiscoveryStarted = 2;

        internal static WifiP2pManager Instance { get; } = new WifiP2pManager();

        private readonly List<IWifiP2pPeer> peers = new List<IWifiP2pPeer>();
        private readonly List<WifiP2pDnsSdServiceInfo> localServices = new List<WifiP2pDnsSdServiceInfo>();
        private IWifiP2pPeer groupPeer;

        public interface IPeerListListener
        {
            void OnPeersAvailable(WifiP2pDeviceList peers);
        }

        public interface IActionListener
        {
            void OnSuccess();

            void OnFailure(WifiP2pFailureReason reason);
        }

        public class Channel : Java.Lang.Object
        {
        }

        /// <summary>
        /// Hook: a peer comes in range.
        /// </summary>
        public static void AddPeer(IWifiP2pPeer peer)
        {
            lock (Instance.peers)
            {
                Instance.peers.Add(peer);
            }
            Broadcast(new Intent(WifiP2pPeersChangedAction));
        }

        /// <summary>
        /// Hook: a peer goes out of range, ending its group.
        /// </summary>
        public static void RemovePeer(IWifiP2pPeer peer)
        {
            lock (Instance.peers)
            {
                Instance.peers.Remove(peer);
            }
            if (Instance.groupPeer == peer)
            {
                Instance.EndGroup();
            }
            Broadcast(new Intent(WifiP2pPeersChangedAction));
        }

        /// <summary>
        /// The context, looper and listener are ignored, so every callback in this stub runs at
        /// once on the calling thread, whereas Android posts callbacks to the given looper.
        /// </summary>
        public Channel Initialize(Context context, Looper looper, Java.Lang.Object listener)
        {
            return new Channel();
        }

        /// <summary>
        /// Discovery runs only with location on, as on the phone; peers in range are then announced.
        /// </summary>
        public void DiscoverPeers(Channel channel, IActionListener listener)
        {
            if (!Locations.LocationManager.Instance.IsProviderEnabled(Locations.LocationManager.GpsProvider))
            {
                listener?.OnFailure(WifiP2pFailureReason.Error);
                return;
            }
            listener?.OnSuccess();
            // Both broadcasts go out at once, and only StopPeerDiscovery ends discovery here,
            // unlike Android, which stops discovery when a connection starts or a group forms.
            var started = new Intent(WifiP2pDiscoveryChangedAction);
            started.PutExtra(ExtraDiscoveryState, WifiP2pDiscoveryStarted);
            Broadcast(started);
            Broadcast(new Intent(WifiP2pPeersChangedAction));
        }

        public void StopPeerDiscovery(Channel channel, IActionListener listener)
        {
            listener?.OnSuccess();
            var stopped = new Intent(WifiP2pDiscoveryChangedAction);
            stopped.PutExtra(ExtraDiscoveryState, WifiP2pDiscoveryStopped);
            Broadcast(stopped);
        }

        public void RequestPeers(Channel channel, IPeerListListener listener)
        {
            var list = new WifiP2pDeviceList();
            lock (peers)
            {
                foreach (var peer in peers)
                {
                    list.DeviceList.Add(new WifiP2pDevice
                    {
                        DeviceName = peer.DeviceName,
                        DeviceAddress = peer.DeviceAddress,
                        Status = peer == groupPeer ? WifiP2pDeviceState.Connected : WifiP2pDeviceState.Available
                    });
                }
            }
            listener.OnPeersAvailable(list);
        }

        public void AddLocalService(Channel channel, WifiP2pDnsSdServiceInfo serviceInfo, IActionListener listener)
        {
            lock (localServices)
            {
                // A service replaces any earlier one of the same type, while Android keeps each
                // added service.
                localServices.RemoveAll(s => s.Record["type"] == serviceInfo.Record["type"]);
                localServices.Add(serviceInfo);
            }
            listener?.OnSuccess();
        }

        /// <summary>
        /// Invites the peer; the connection broadcast tells whether the group formed.
        /// </summary>
        public void Connect(Channel channel, WifiP2pConfig config, IActionListener listener)
        {
            IWifiP2pPeer peer;
            lock (peers)
            {
                peer = peers.FirstOrDefault(p => p.DeviceAddress == config.DeviceAddress);
            }
            if (peer == null)
            {
                listener?.OnFailure(WifiP2pFailureReason.Error);
                return;
            }
            listener?.OnSuccess();
            List<IDictionary<string, string>> services;
            lock (localServices)
            {
                services = localServices.Select(s => s.Record).ToList();
            }
            Task.Run(() =>
            {
                // Only the PIN reaches the peer and Wps.Setup is ignored, whereas Android chooses
                // the WPS method from Wps.Setup.
                bool connected = peer.Connect(config.Wps.Pin, services);
                if (connected)
                {
                    groupPeer = peer;
                }
                SendConnectionChanged(connected);
            });
        }

        public void RemoveGroup(Channel channel, IActionListener listener)
        {
            EndGroup();
            listener?.OnSuccess();
        }

        internal void EndGroup()
        {
            var peer = groupPeer;
            groupPeer = null;
            if (peer != null)
            {
                peer.Disconnect();
                SendConnectionChanged(false);
            }
        }

        private static void SendConnectionChanged(bool connected)
        {
            var intent = new Intent(WifiP2pConnectionChangedAction);
            // The broadcast carries only the network info, while Android's connection-change
            // broadcast also carries the P2P info and group extras.
            intent.PutExtra(ExtraNetworkInfo, new NetworkInfo(connected));
            Broadcast(intent);
        }

        private static void Broadcast(Intent intent)
        {
            (Application.Context ?? new Context()).SendBroadcast(intent);
        }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static LocationManager Instance { get; } = new LocationManager();

        /// <summary>
        /// Hook: whether the phone's location (GPS) is on.
        /// </summary>
        public static bool LocationEnabled { get; set; } = true;

        public bool IsProviderEnabled(string provider)
        {
            // The provider argument is ignored, so one flag answers for every provider, unlike
            // Android, which reports each provider separately.
            return LocationEnabled;
        }
    }
}
