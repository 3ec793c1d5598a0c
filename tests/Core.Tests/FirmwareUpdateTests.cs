/*
 * Runs firmware updates end to end against the simulated machine, with the X8 updater after
 * ConnectAsync and with the Cecilia updater after a USB attach. StoreUpdate writes a licence file
 * and a firmware package into a new folder under each of the firmware storage download paths. It
 * then signals a finished download and returns the one firmware the storage lists. A Recorder
 * passed as the progress listener collects every reported state, each per-device status and the
 * last error message. The tests compare these against expected sequences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cloud;
using Synovia.Core.DeviceInfo;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Synovia.Core.LicenseData;
using Synovia.Core.Storage;
using Xunit;

namespace Synovia.Core.Tests
{
    public class FirmwareUpdateTests
    {
        private static IFirmwareUpdate StoreUpdate(MachineConnection app, params (string code, HemiDeviceType type, string version)[] images)
        {
            var storage = app.Resolve<IFirmwareStorage>();
            // A random folder name keeps a second StoreUpdate call in the same test from writing
            // over the first one's files.
            string folder = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(storage.LicenseDownloadPath, folder));
            // The licence is issued for serial 1740512, the serial the simulated machine reports
            // in the connectivity tests. It lists the same device types and versions as the
            // package, each with an empty third field.
            File.WriteAllBytes(Path.Combine(storage.LicenseDownloadPath, folder, "update.kbf"), LicenseFiles.LicenseKbf("1740512", "Update",
                LicenseFiles.FirmwareLicenseData(Guid.NewGuid(), SerialNumberType.WeldingMachine, "Update",
                    images.Select(i => (i.type, i.version, "")))));
            Directory.CreateDirectory(Path.Combine(storage.PackageDownloadPath, folder));
            File.WriteAllBytes(Path.Combine(storage.PackageDownloadPath, folder, "firmware.kbf"), LicenseFiles.FirmwarePackage(images));
            // After the download is marked finished, Single requires exactly one listed firmware,
            // so a firmware left over from an earlier update would make this throw.
            storage.DownloadFinished(true);
            return storage.Firmwares.Single();
        }

        [Fact]
        public async Task X8UpdateWalksToDoneAndMachineReportsNewVersion()
        {
            using var app = new MachineConnection();
            await app.ConnectAsync();
            var update = StoreUpdate(app, ("WF", HemiDeviceType.WireFeeder, "2.0.0"));
            var listener = new Recorder();

            // The last argument lists the device ids to update. "1.7" is the id in runs expected
            // to succeed, and "1.1" in runs expected to fail.
            await app.Resolve<IX8FirmwareUpdater>().UpdateFirmwareAsync(update, listener, new[] { "1.7" });

            // Distinct collapses repeated reports of a state, such as several Uploading progress
            // reports, so only the order of first appearances is checked.
            Assert.Equal(new[] { FirmwareUpdateState.Uploading, FirmwareUpdateState.Initializing, FirmwareUpdateState.Activating,
                FirmwareUpdateState.Updating, FirmwareUpdateState.Validating, FirmwareUpdateState.Rebooting, FirmwareUpdateState.Done },
                listener.States.Distinct());
            Assert.Contains(("1.7", UpdateTargetStatus.UpdateVerified), listener.Devices);
            var devices = await app.Resolve<IDeviceInfoProvider>().GetDeviceInfoAsync();
            Assert.Equal("2.0.0", devices.Single(d => d.DeviceType == HemiDeviceType.WireFeeder).ApplicationSwVersion);
            // After a successful update, storage no longer lists the firmware.
            Assert.Empty(app.Resolve<IFirmwareStorage>().Firmwares);
        }

        [Fact]
        public async Task X8RefusedStepFailsAndCancelCancels()
        {
            using var app = new MachineConnection();
            await app.ConnectAsync();
            var update = StoreUpdate(app, ("WF", HemiDeviceType.WireFeeder, "2.0.0"));
            var updater = app.Resolve<IX8FirmwareUpdater>();
            var refused = new Recorder();

            await updater.UpdateFirmwareAsync(update, refused, new[] { "1.1" });

            Assert.Equal(FirmwareUpdateState.Failed, refused.States.Last());
            Assert.Contains("1.1", refused.Error);
            // Cancelling from inside the listener when Updating is reported tests cancellation in
            // the middle of a run. The run must end in Cancelled and leave UpdateOngoing false.
            var cancelled = new Recorder { OnState = state => { if (state == FirmwareUpdateState.Updating) updater.CancelUpdate(); } };
            await updater.UpdateFirmwareAsync(update, cancelled, new[] { "1.7" });
            Assert.Equal(FirmwareUpdateState.Cancelled, cancelled.States.Last());
            Assert.False(updater.UpdateOngoing);
        }

        [Fact]
        public async Task CeciliaUpdateWritesEveryChunkAndReportsFailure()
        {
            using var app = new MachineConnection();
            var connectivity = app.Connectivity;
            app.Machine.Usb.PlugIn();
            app.Resolve<Synovia.Core.USB.IUsbOperations>().InvokeUsbStateChanged();
            // Waits up to about 10 seconds, in 100 ms steps, for the USB connection to be
            // established.
            for (int i = 0; i < 100 && connectivity.ConnectionType != Connectivity.ConnectionType.Usb; i++)
            {
                await Task.Delay(100);
            }
            var updater = app.Resolve<ICeciliaFirmwareUpdater>();
            var listener = new Recorder();

            await updater.UpdateFirmwareAsync(StoreUpdate(app, ("WF", HemiDeviceType.WireFeeder, "2.1.0")), listener, new[] { "1.7" });

            Assert.Equal(FirmwareUpdateState.Done, listener.States.Last());
            Assert.True(updater.UpdateDone);
            // Exactly three UnderUpdate reports are required, so an update that skipped or
            // repeated one would fail here.
            Assert.Equal(3, listener.Devices.Count(d => d.status == UpdateTargetStatus.UnderUpdate));
            Assert.Equal("2.1.0", app.Machine.State.Devices.Single(d => d.Type == "WF").ApplicationVersion);
            // UpdateDone stays set after a successful run until ClearUpdateDone is called.
            updater.ClearUpdateDone();
            Assert.False(updater.UpdateDone);

            // Marking the power source as failing its update drives the failure path. The error
            // text must reach the listener, and UpdateDone must stay false.
            app.Machine.State.Devices.Single(d => d.Type == "PS").UpdateFails = true;
            var failing = new Recorder();
            await updater.UpdateFirmwareAsync(StoreUpdate(app, ("PS", HemiDeviceType.PowerSource, "3.0.0")), failing, new[] { "1.1" });
            Assert.Equal(FirmwareUpdateState.Failed, failing.States.Last());
            Assert.Contains(("1.1", UpdateTargetStatus.UpdateFailed), failing.Devices);
            Assert.Contains("Flash write failed", failing.Error);
            Assert.False(updater.UpdateDone);
        }

        private class Recorder : IFirmwareUpdateProgressListener
        {
            public List<FirmwareUpdateState> States { get; } = new List<FirmwareUpdateState>();
            public List<(string id, UpdateTargetStatus status)> Devices { get; } = new List<(string, UpdateTargetStatus)>();
            public string Error { get; private set; }
            public Action<FirmwareUpdateState> OnState { get; set; }

            public void Report(FirmwareUpdateState state, double progress = 0, string errorMessage = null)
            {
                // States is locked because Report may be called from a thread other than the
                // test's.
                lock (States)
                {
                    States.Add(state);
                }
                // A null message keeps the earlier error, so Error holds the most recent non-null
                // message even after later reports without text.
                Error = errorMessage ?? Error;
                // OnState runs after the state is recorded and on the reporting thread, which lets
                // a test act, for example by cancelling, when a chosen state is reported.
                OnState?.Invoke(state);
            }

            public void ReportDevice(string id, UpdateTargetStatus status, int progress)
            {
                Devices.Add((id, status));
            }
        }
    }
}
