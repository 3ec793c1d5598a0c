/*
 * StartReporting runs a report at once, then hourly through the periodic task; while reporting is
 * on, a change to Connected also starts a run. Each run publishes the phone's thing shadow, stores
 * the connected machine's cloud report under its serial number, then publishes each stored report
 * and deletes it once published. The reporting flag is shared by the caller, the timer callback
 * and the connectivity event.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;
using Synovia.Core.IoT;
using Synovia.Core.MobileDeviceInfo;
using Synovia.Core.PeriodicTask;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;

namespace Synovia.Core.Reporting
{
    /// <summary>
    /// While reporting, publishes the phone's usage shadow now and every period, keeps the
    /// connected machine's cloud report until it is sent, and publishes the stored reports.
    /// </summary>
    public class Reporter : IReporter
    {
        private static readonly ILog Log = LogManager.GetLogger<Reporter>();

        private static readonly TimeSpan ReportingPeriod = TimeSpan.FromHours(1);

        private readonly IIoTClient ioTClient;
        private readonly IMobileDeviceInfo mobileDeviceInfo;
        private readonly IApplicationInfo applicationInfo;
        private readonly IPeriodicTask periodicTask;
        private readonly IDeviceInfoProvider deviceInfoProvider;
        private readonly ICloudReportStorage cloudReportStorage;
        private readonly IConnectivity connectivity;
        /// <summary>
        /// Volatile because the timer callback and the connectivity event read it on threads other
        /// than the one that calls Start or Stop.
        /// </summary>
        private volatile bool reporting;

        public Reporter(IIoTClient ioTClient, IMobileDeviceInfo mobileDeviceInfo, IApplicationInfo applicationInfo,
            IPeriodicTask periodicTask, IDeviceInfoProvider deviceInfoProvider, ICloudReportStorage cloudReportStorage,
            IConnectivity connectivity)
        {
            this.ioTClient = ioTClient;
            this.mobileDeviceInfo = mobileDeviceInfo;
            this.applicationInfo = applicationInfo;
            this.periodicTask = periodicTask;
            this.deviceInfoProvider = deviceInfoProvider;
            this.cloudReportStorage = cloudReportStorage;
            this.connectivity = connectivity;
            // The handler stays subscribed after StopReporting; only the reporting flag keeps it
            // from starting runs.
            connectivity.ConnectionStateChanged += OnConnectionStateChanged;
        }

        public void StartReporting()
        {
            reporting = true;
            ReportAsync().Forget();
            // The timer's first tick comes one period later, so the call above covers the start.
            periodicTask.Start(now => ReportAsync().Forget(), ReportingPeriod);
        }

        public void StopReporting()
        {
            reporting = false;
            periodicTask.Stop();
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            if (args.ConnectionState == ConnectionState.Connected && reporting)
            {
                ReportAsync().Forget();
            }
        }

        private async Task ReportAsync()
        {
            try
            {
                await ioTClient.PublishAsync(JsonConvert.SerializeObject(new ThingShadow(mobileDeviceInfo, applicationInfo)))
                    .ConfigureAwait(false);
                await FetchCloudReportAsync().ConfigureAwait(false);
                // Each report is removed only after its own publish succeeds, so a failed publish
                // leaves it and those after it for the next run. A failed shadow publish skips the
                // whole run.
                foreach (var report in cloudReportStorage.CloudReports)
                {
                    await ioTClient.PublishAsync(report.Value).ConfigureAwait(false);
                    cloudReportStorage.RemoveCloudReport(report.Key);
                }
            }
            catch (Exception exception)
            {
                Log.Warn($"Reporting failed: {exception.Message}");
            }
        }

        private async Task FetchCloudReportAsync()
        {
            string serialNumber = connectivity.SerialNumber;
            // Only a machine reached over Wi-Fi Direct with a known serial number is asked for its
            // report; otherwise storage is left as it is.
            if (connectivity.ConnectionState != ConnectionState.Connected ||
                connectivity.ConnectionType != ConnectionType.WifiDirect || string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            try
            {
                // A device read error is logged, and the run goes on to publish what is already
                // stored.
                cloudReportStorage.SaveCloudReport(serialNumber, await deviceInfoProvider.GetCloudReportAsync().ConfigureAwait(false));
            }
            catch (DeviceInfoException exception)
            {
                Log.Warn($"Failed to read the cloud report: {exception.Message}");
            }
        }
    }
}
