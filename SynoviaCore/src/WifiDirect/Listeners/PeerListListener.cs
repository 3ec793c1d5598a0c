/*
 * Passes each Wi-Fi Direct peer list that Android delivers to the action given to the constructor.
 */
using System;
using Android.Net.Wifi.P2p;

namespace Synovia.Core.WifiDirect.Listeners
{
    public class PeerListListener : Java.Lang.Object, WifiP2pManager.IPeerListListener
    {
        readonly Action<WifiP2pDeviceList> onPeersAvailableAction;

        public PeerListListener(Action<WifiP2pDeviceList> onPeersAvailableAction)
        {
            this.onPeersAvailableAction = onPeersAvailableAction;
        }
        public void OnPeersAvailable(WifiP2pDeviceList peers)
        {
            // With a null action, the callback does nothing.
            onPeersAvailableAction?.Invoke(peers);
        }
    }
}
