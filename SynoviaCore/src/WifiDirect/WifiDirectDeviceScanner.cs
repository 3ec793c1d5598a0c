/*
 * Keeps WiFi Direct peer discovery running and turns peer-list broadcasts into DevicesUpdated
 * events. The scanner stores no devices of its own: Devices reads the connection's list live, so
 * handlers of DevicesUpdated see whatever the connection holds at that moment. StartScanner starts
 * discovery once, then has the periodic task call DiscoverPeers every ScanPeriod until
 * StopScanner. RescanDeviceAsync uses the same list, triggering discovery again each time it
 * polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Synovia.Core.Connectivity;
using Synovia.Core.PeriodicTask;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// Keeps peer discovery going while started and tells when the peer list changes.
    /// </summary>
    public class WifiDirectDeviceScanner : IWifiDirectDeviceScanner
    {
        /// <summary>
        /// Interval between the periodic DiscoverPeers calls made while the scanner runs.
        /// </summary>
        private static readonly TimeSpan ScanPeriod = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Wait between two checks of the device list in RescanDeviceAsync, each followed by a new
        /// DiscoverPeers call.
        /// </summary>
        private static readonly TimeSpan RescanPollDelay = TimeSpan.FromMilliseconds(500);

        private readonly IWifiDirectConnection wifiDirectConnection;
        private readonly IPeriodicTask periodicTask;

        public WifiDirectDeviceScanner(IWifiDirectConnection wifiDirectConnection, IWifiBroadcastReceiver broadcastReceiver,
            IPeriodicTask periodicTask)
        {
            this.wifiDirectConnection = wifiDirectConnection;
            this.periodicTask = periodicTask;
            // Subscribed after the connection, which reads the new peer list first.
            broadcastReceiver.OnWifiP2PPeersChanged += (sender, args) => DevicesUpdated?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<IConnectibleDevice> Devices => wifiDirectConnection.Devices;

        public event EventHandler<EventArgs> DevicesUpdated;

        public void StartScanner()
        {
            wifiDirectConnection.StartPeerDiscovery();
            // The time argument the periodic task passes in is ignored; each tick only restarts
            // discovery.
            periodicTask.Start(now => wifiDirectConnection.DiscoverPeers(), ScanPeriod);
        }

        public void StopScanner()
        {
            periodicTask.Stop();
        }

        /// <summary>
        /// Returns true once a device with exactly this address is in Devices, false when the
        /// timeout passes first. With a 2 s timeout it calls DiscoverPeers at 0, 0.5, 1.0, 1.5 and
        /// 2.0 s, so five calls at most. A zero timeout makes one call and succeeds only if the
        /// device is already listed.
        /// </summary>
        public async Task<bool> RescanDeviceAsync(string address, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            wifiDirectConnection.DiscoverPeers();
            while (!Devices.Any(device => device.Address == address))
            {
                if (DateTime.Now >= end)
                {
                    return false;
                }
                await Task.Delay(RescanPollDelay).ConfigureAwait(false);
                wifiDirectConnection.DiscoverPeers();
            }
            return true;
        }
    }
}
