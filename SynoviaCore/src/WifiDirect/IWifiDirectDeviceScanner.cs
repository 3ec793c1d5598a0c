/*
 * Scanner that can be started and stopped and exposes the devices it has found, with
 * DevicesUpdated raised on changes. It can also rescan one address within a TimeSpan timeout and
 * report the result as a bool.
 */
using Synovia.Core.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.WifiDirect
{
    public interface IWifiDirectDeviceScanner
    {
        void StartScanner();
        void StopScanner();
        Task<bool> RescanDeviceAsync(string address, TimeSpan timeout);
        IEnumerable<IConnectibleDevice> Devices { get; }
        event EventHandler<EventArgs> DevicesUpdated;
    }
}
