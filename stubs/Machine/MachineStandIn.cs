// The welding-system stand-in as a whole: its state, web API, WiFi Direct peer and USB accessory.
using System;
using Android.Net.Wifi.P2p;

namespace Machine
{
    public class MachineStandIn : IDisposable
    {
        public MachineStandIn(string dataFile = null)
        {
            State = MachineState.Load(dataFile ?? MachineState.DefaultDataFile);
            WebApi = new WebApi(State);
            Peer = new WifiDirectPeer(State, WebApi);
            Usb = new UsbAccessoryDevice(State);
        }

        public MachineState State { get; }

        public WebApi WebApi { get; }

        public WifiDirectPeer Peer { get; }

        public UsbAccessoryDevice Usb { get; }

        /// <summary>
        /// The machine comes in WiFi Direct range of the phone.
        /// </summary>
        public void ComeInRange()
        {
            WifiP2pManager.AddPeer(Peer);
        }

        public void Dispose()
        {
            WifiP2pManager.RemovePeer(Peer);
            Usb.Dispose();
            WebApi.Dispose();
        }
    }
}
