using System;
using System.Linq;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;

namespace Synovia.Core.LicenseStatus
{
    /// <summary>
    /// Checks the connected machine's serial number: Ok when the serial number the connection
    /// reports is the one the machine's connectivity device reports in its device list, Tampered
    /// when they differ, Unknown while not connected or while the list cannot be read.
    /// </summary>
    public class SerialNumberStatusProvider : ISerialNumberStatusProvider
    {
        private static readonly ILog Log = LogManager.GetLogger<SerialNumberStatusProvider>();

        private readonly IConnectivity connectivity;
        private readonly IDeviceInfoProvider deviceInfoProvider;

        public SerialNumberStatusProvider(IConnectivity connectivity, IDeviceInfoProvider deviceInfoProvider)
        {
            this.connectivity = connectivity;
            this.deviceInfoProvider = deviceInfoProvider;
            connectivity.ConnectionStateChanged += OnConnectionStateChanged;
        }

        public SerialNumberStatus Status { get; private set; }

        private async void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            Status = SerialNumberStatus.Unknown;
            if (args.ConnectionState != ConnectionState.Connected || connectivity.ConnectionType != ConnectionType.WifiDirect)
            {
                return;
            }
            try
            {
                var connectivityDevice = (await deviceInfoProvider.GetDeviceInfoAsync().ConfigureAwait(false))
                    .FirstOrDefault(device => device.DeviceType == HemiDeviceType.ConnectivityDevice);
                if (connectivityDevice != null)
                {
                    Status = string.Equals(connectivityDevice.SerialNumber, connectivity.SerialNumber, StringComparison.Ordinal)
                        ? SerialNumberStatus.Ok
                        : SerialNumberStatus.Tampered;
                }
            }
            catch (DeviceInfoException exception)
            {
                Log.Warn($"Failed to check the serial number: {exception.Message}");
            }
        }
    }
}
