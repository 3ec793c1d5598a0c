// Stand-in for Android.Net.Wifi.P2p of Mono.Android: only the members the project calls.
namespace Android.Net.Wifi.P2p
{
    public class WifiP2pDeviceList : Java.Lang.Object
    {
    }

    public class WifiP2pManager : Java.Lang.Object
    {
        public interface IPeerListListener
        {
            void OnPeersAvailable(WifiP2pDeviceList peers);
        }
    }
}
