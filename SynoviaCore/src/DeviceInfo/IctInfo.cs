/*
 * Keeps the software version of the connectivity device current and derives from it the device
 * types that are supported. Connection events drive it. On Connected it reads all device infos,
 * takes the first one of type ConnectivityDevice and parses its ApplicationSwVersion. On
 * NotConnected it clears the version. After either event it stores the result in IctVersion and
 * raises IctVersionChanged. SupportedDeviceTypes is computed from IctVersion on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Synovia.Core.Connectivity;

namespace Synovia.Core.DeviceInfo
{
    public class IctInfo : IIctInfo
    {
        private readonly IDeviceInfoProvider deviceInfoProvider;

        public Version IctVersion { get; private set; }
        public event EventHandler<EventArgs> IctVersionChanged;
        private static readonly ILog Log = LogManager.GetLogger<IctInfo>();

        /// <summary>
        /// Because the subscription starts here, IctVersion stays null until the first Connected
        /// event after construction. The module registers this class as a single instance, so there
        /// is only one subscription.
        /// </summary>
        public IctInfo(IDeviceInfoProvider deviceInfoProvider, IConnectivity connectivity)
        {
            this.deviceInfoProvider = deviceInfoProvider;
            connectivity.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private async void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            // Other connection states are ignored and leave the stored version as it is.
            if (args.ConnectionState == ConnectionState.Connected || args.ConnectionState == ConnectionState.NotConnected)
            {
                // Stays null when no connectivity device is listed, when its version string does
                // not parse or when the read throws DeviceInfoException. A Connected event then
                // still publishes null.
                Version version = null;
                if (args.ConnectionState == ConnectionState.Connected)
                {
                    try
                    {
                        IDeviceInfo connectivityDeviceInfo =
                            (await this.deviceInfoProvider.GetDeviceInfoAsync()).FirstOrDefault(
                                x => x.DeviceType == HemiDeviceType.ConnectivityDevice);

                        if (connectivityDeviceInfo != null)
                        {
                            try
                            {
                                version = new Version(connectivityDeviceInfo.ApplicationSwVersion);
                                Log.Debug($"ICT version number: {version}");
                            }
                            catch (Exception exception)
                            {
                                Log.Debug($"Could not parse ICT version: {exception.Message}");
                            }
                        }
                    }
                    catch (DeviceInfoException exception)
                    {
                        Log.Warn($"Failed to read device info: {exception.Message}");
                    }
                }
                // A disconnect while the device info was read has already reset the version.
                if (args.ConnectionState == ConnectionState.Connected && ((IConnectivity) sender).ConnectionState != ConnectionState.Connected)
                {
                    // Returning here keeps the null stored by the NotConnected handler instead of
                    // a version read for a link that is gone. No event is raised in this case.
                    return;
                }
                IctVersion = version;
                this.IctVersionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IEnumerable<HemiDeviceType> SupportedDeviceTypes
        {
            get
            {
                // While the version is unknown, no device type is reported as supported.
                if (this.IctVersion == null)
                {
                    return Enumerable.Empty<HemiDeviceType>();
                }

                var result = new List<HemiDeviceType>
                {
                    HemiDeviceType.MasterUi,
                    HemiDeviceType.AutomationPlatform,
                    HemiDeviceType.MultiProcessPlatform,
                    HemiDeviceType.RobotAdapterIpi,
                    HemiDeviceType.PowerSource,
                    HemiDeviceType.WirefeederArrayPlatform,
                    HemiDeviceType.SmartWirefeederArray,
                    HemiDeviceType.WirefeederArrayIpi,
                    HemiDeviceType.WirefeederArrayUi,
                    HemiDeviceType.MultiCharger,
                    HemiDeviceType.PowerSourceMasterMode,
                    HemiDeviceType.SmartPowerSource,
                    HemiDeviceType.AutomationPlatformIpi,
                    HemiDeviceType.AutomationPlatformPs,
                    HemiDeviceType.JouleMeter,
                    HemiDeviceType.WcpIpi,
                    HemiDeviceType.JouleMeterArray,
                    HemiDeviceType.PowerSourceMasterMode,
                    HemiDeviceType.MpuPs
                };

                //Support Smart Power Source 3 from ict-version 1.21.32.0 on
                if(IctVersion >= Version.Parse("1.21.32.0"))
                {
                    result.Add(HemiDeviceType.SmartPowerSource3);
                }
                
                return result;
            }
        }
    }
}
