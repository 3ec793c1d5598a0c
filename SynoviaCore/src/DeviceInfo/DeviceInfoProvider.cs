/*
 * Fetches information about the devices behind the connected host. For a USB connection the device
 * list comes straight from usbOperations. Otherwise it is downloaded from the host's devices
 * endpoint and parsed, and each setup panel gets a second request for its connection mode. The
 * same endpoint with a report query returns a cloud report, validated and returned as raw text,
 * and HTTP failures are wrapped in DeviceInfoException. GetInstalledPowerSource derives a number
 * from the function ids of installed features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Http;
using Synovia.Core.Tasks;
using Synovia.Core.USB;

// ReSharper disable CheckNamespace

namespace Synovia.Core.DeviceInfo
{
    internal class DeviceInfoProvider : IDeviceInfoProvider
    {
        private readonly IHttpOperations httpOperations;
        private readonly IHostAddress hostAddress;
        private readonly IDeviceInfoResponseParser parser;
        private readonly IConnectivity connectivity;
        private readonly IFeatureInstallOperations featureInstallOperations;
        private readonly IUsbOperations usbOperations;
        /// <summary>
        /// Built from HostAddress on each use, so requests follow the current connection;
        /// ConnectionModeUrl still needs the device Id appended, giving
        /// "&lt;host&gt;/devices?connectionmode&amp;id=" plus the Id.
        /// </summary>
        private string DeviceInfoUrl => hostAddress.HostAddress + "/devices";
        private string CloudReportUrl => DeviceInfoUrl + "?report";
        private string ConnectionModeUrl => DeviceInfoUrl + "?connectionmode&id=";

        public DeviceInfoProvider(IHttpOperations httpOperations,
                                  IHostAddress hostAddress,
                                  IDeviceInfoResponseParser parser,
                                  IConnectivity connectivity,
                                  IUsbOperations usbOperations,
                                  IFeatureInstallOperations featureInstallOperations)
        {
            this.httpOperations = httpOperations;
            this.hostAddress = hostAddress;
            this.parser = parser;
            this.connectivity = connectivity;
            this.usbOperations = usbOperations;
            this.featureInstallOperations = featureInstallOperations;
        }

        public async Task<IEnumerable<IDeviceInfo>> GetDeviceInfoAsync()
        {
            if (connectivity.ConnectionType == ConnectionType.Usb)
            {
                // Returns the USB list as it stands, or null without usbOperations;
                // WirelessConnection is not set on these entries.
                return usbOperations?.DeviceList;
            }

            var deviceList = new List<IDeviceInfo>();
            try
            {
                var response = await httpOperations.DownloadStringAsync(DeviceInfoUrl, CancellationToken.None)
                                                   .ConfigureAwait(false);
                deviceList = parser.ParseDeviceInfos(response).ToList();

                // Makes one extra request per setup panel, one after another; every other device
                // type is marked not wireless without a request.
                foreach (var device in deviceList)
                {
                    if (device.DeviceType == HemiDeviceType.SetupPanel)
                    {
                        var connectionModeResponse = await httpOperations.DownloadStringAsync(ConnectionModeUrl + device.Id,
                                                                                  CancellationToken.None)
                                                            .ConfigureAwait(false);
                        device.WirelessConnection = parser.ParseConnectionMode(connectionModeResponse);
                    }
                    else
                    {
                        device.WirelessConnection = false;
                    }
                }
            }
            catch (HttpException ex)
            {
                throw new DeviceInfoException("Failed to download device listing: " + ex.Message, ex);
            }
            return deviceList;
        }

        public async Task<string> GetCloudReportAsync()
        {
            try
            {
                var response = await httpOperations.DownloadStringAsync(CloudReportUrl, CancellationToken.None)
                                                   .ConfigureAwait(false);

                // Throws DeviceInfoException on an ERROR result; a response whose result cannot be
                // parsed is still returned.
                parser.ValidateCloudReportResponse(response);
                return response;
            }
            catch (HttpException ex)
            {
                throw new DeviceInfoException("Failed to download cloud report: " + ex.Message, ex);
            }
        }

        private static readonly ILog Log = LogManager.GetLogger<DeviceInfoProvider>();

        /// <summary>
        /// Starts at 400 and walks every function of every installed feature: id 24 sets 600 and id
        /// 23 sets 500, so the last matching function wins. Example: functions 23 then 24 give 600,
        /// and in the reverse order 500. Any exception is logged and the value reached so far is
        /// returned.
        /// </summary>
        public async Task<int> GetInstalledPowerSource()
        {
            int powerSource = 400;

            try
            {
                var features = await featureInstallOperations.GetInstalledFeaturesAsync();
                foreach (var feature in features)
                {
                    foreach (var functionItem in feature.Functions)
                    {
                        if (functionItem.Id == 24)
                        {
                            powerSource = 600;
                        }
                        if (functionItem.Id == 23)
                        {
                            powerSource = 500;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"GetInstalledPowerSource() error: {ex.Message}");
            }
            return powerSource;
        }
    }
}
