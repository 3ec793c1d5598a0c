using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cloud;
using Synovia.Core.Backup;
using Synovia.Core.DeviceInfo;
using Synovia.Core.ErrorLog;
using Synovia.Core.Features;
using Synovia.Core.LicenseData;
using Synovia.Core.LicenseStatus;
using Synovia.Core.Storage;
using Synovia.Core.USB;
using Synovia.MaintenanceTool.ViewModels;
using Xunit;

namespace Synovia.Core.Tests
{
    public class MachineTests
    {
        [Fact]
        public async Task DeviceInfoAndCloudReportComeFromTheMachine()
        {
            using var app = new MachineConnection();
            var status = app.Resolve<ISerialNumberStatusProvider>();
            await app.ConnectAsync();
            var provider = app.Resolve<IDeviceInfoProvider>();

            var devices = (await provider.GetDeviceInfoAsync()).ToList();

            // The order is part of the check: index 1 is the wire feeder whose versions are
            // checked next.
            Assert.Equal(new[] { HemiDeviceType.PowerSource, HemiDeviceType.WireFeeder, HemiDeviceType.ConnectivityDevice }, devices.Select(d => d.DeviceType));
            Assert.Equal("1.9.0", devices[1].ApplicationSwVersion);
            Assert.Equal("1.0", devices[1].FileSystemVersion);
            Assert.Equal("1", devices[1].SubSystem);
            Assert.Contains("FR-2018-0457", await provider.GetCloudReportAsync());
            // The status is set in the background, so this polls every 100 ms for up to 50 rounds,
            // about five seconds, while it is still Unknown.
            for (int i = 0; i < 50 && status.Status == SerialNumberStatus.Unknown; i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(SerialNumberStatus.Ok, status.Status);
        }

        [Fact]
        public async Task ErrorLogAndActiveErrorComeFromTheMachine()
        {
            using var app = new MachineConnection();
            await app.ConnectAsync();

            var errors = await app.Resolve<IErrorLogProvider>().GetErrorLogAsync(new[] { "1.1", "1.7", "9.9" });

            // Sorted before comparing, so the order in which the devices answer does not matter.
            Assert.Equal(new[] { 5, 12, 31 }, errors.Select(e => e.ErrorNumber).OrderBy(n => n));
            Assert.Equal(new DateTime(2024, 5, 3, 11, 2, 0), errors.Single(e => e.ErrorNumber == 31).Timestamp);
            var monitor = app.Resolve<IActiveErrorMonitor>();
            var changed = new TaskCompletionSource<bool>();
            // The source completes only once a change leaves at least one active error;
            // TrySetResult lets later events pass without throwing.
            monitor.ActiveErrorsChanged += (s, e) => { if (monitor.ActiveErrors.Any()) changed.TrySetResult(true); };
            monitor.StartPolling();
            // Throws TimeoutException after ten seconds if no active error shows up, which fails
            // the test.
            await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            monitor.StopPolling();
            var active = Assert.Single(monitor.ActiveErrors);
            Assert.Equal(12, active.ErrorNumber);
            Assert.Equal("1.1", active.DeviceId);
        }

        [Fact]
        public async Task FeatureLicenceInstallsAndAllAreRemoved()
        {
            using var app = new MachineConnection();
            await app.ConnectAsync();
            var storage = app.Resolve<IFeatureStorage>();
            // Two downloads are placed; the test expects only the licence for 1740512 to install,
            // while the 999 one stays in storage.
            PlaceFeature(storage, "1_pulse", "1740512", Guid.NewGuid());
            PlaceFeature(storage, "2_other", "999", Guid.NewGuid());
            // Makes the storage read the placed folders; Features is empty before this.
            storage.DownloadFinished(true);
            var installer = app.Resolve<IFeatureInstaller>();

            // Every stored feature is paired with a null progress listener.
            var installed = await installer.InstallFeaturesAsync(storage.Features.Select(f => Tuple.Create(f, (IFeatureInstallationProgressListener) null)).ToList());

            Assert.Equal("1740512", Assert.Single(installed).SerialNumber);
            var listed = Assert.Single(await installer.GetInstalledFeaturesAsync());
            Assert.Equal(7U, listed.FeatureId);
            Assert.Equal("Pulse", listed.FeatureName);
            Assert.Equal("WisePulse", listed.Functions.Single().Name);
            Assert.Equal(0x1AU, listed.Curves.Single().Id);
            Assert.Equal("999", Assert.Single(storage.Features).SerialNumber);
            await installer.RemoveAllLicensesAsync();
            Assert.Empty(await installer.GetInstalledFeaturesAsync());
        }

        /// <summary>
        /// Writes a licence file and a dummy package into folders with the same name under the
        /// licence and the package download paths.
        /// </summary>
        private static void PlaceFeature(IStorage storage, string folder, string serialNumber, Guid uuid)
        {
            byte[] licence = LicenseFiles.LicenseKbf(serialNumber, "Pulse", LicenseFiles.FeatureLicenseData(uuid,
                SerialNumberType.WeldingMachine, 7, "Pulse", "Pulse welding", new byte[] { 7 }, new byte[0], new uint[] { 0x1A }, new uint[0]));
            Directory.CreateDirectory(Path.Combine(storage.LicenseDownloadPath, folder));
            File.WriteAllBytes(Path.Combine(storage.LicenseDownloadPath, folder, "pulse.kbf"), licence);
            Directory.CreateDirectory(Path.Combine(storage.PackageDownloadPath, folder));
            File.WriteAllText(Path.Combine(storage.PackageDownloadPath, folder, "pulse.zip"), "package");
        }

        [Fact]
        public async Task BackupIsTakenAndRestored()
        {
            using var app = new MachineConnection();
            await app.ConnectAsync();
            var listener = new ProgressRecorder();

            BackupData backup = await app.Resolve<IBackupCreator>().CreateBackup(listener);

            Assert.Equal("X8 MIG Welder", backup.meta.machine);
            Assert.Equal("FR-2018-0457", backup.meta.frameSerialNumber);
            Assert.Contains("1.7", backup.meta.devices.Select(d => d.id));
            // The backup holds 3; it is set to 1 in the backup and to 2 on the machine, so after
            // the upload a value of 1 on the machine proves the restore.
            Assert.Equal(3, (int) backup.Settings["weldingPrograms"]["active"]);
            backup.Settings["weldingPrograms"]["active"] = 1;
            app.Machine.State.Settings["weldingPrograms"]["active"] = 2;

            Assert.True(await app.Resolve<IBackupUploader>().UploadBackup(listener, backup));

            Assert.Equal(BackupState.Completed, listener.Last);
            Assert.Equal(1, (int) app.Machine.State.Settings["weldingPrograms"]["active"]);
            backup.meta.machine = "Other welder";
            // A backup whose machine name differs from the connected machine is refused and ends
            // as Error.
            Assert.False(await app.Resolve<IBackupUploader>().UploadBackup(listener, backup));
            Assert.Equal(BackupState.Error, listener.Last);
            // A restore that turns to an error after 100 percent ends as an error.
            backup.meta.machine = "X8 MIG Welder";
            app.Machine.State.RestoreFails = true;
            // WaitAsync bounds the failing restore to twenty seconds, so a hang fails the test
            // instead of stalling it.
            Assert.False(await app.Resolve<IBackupUploader>().UploadBackup(listener, backup).WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(BackupState.Error, listener.Last);
        }

        [Fact]
        public async Task UsbOperationsReadOnBoardDevicesAndReceiverSerial()
        {
            using var app = new MachineConnection();
            var usb = app.Resolve<IUsbOperations>();
            app.Machine.Usb.PlugIn();

            Assert.True(usb.IsSynoviaAccessoryConnected());
            Assert.True(usb.OpenAccessory());
            await usb.GetDevicesOnBoard();

            Assert.Equal((ushort) DeviceId.HemiRf, usb.ReceiverId);
            Assert.Contains(usb.DeviceList, d => d.DeviceType == HemiDeviceType.PowerSource && d.SerialNumber == "PS-10021" && d.Id == "1.1");
            Assert.Equal("1740512", await usb.GetSerialNumber());
            Assert.True(usb.CloseAccessory());
        }

        private class ProgressRecorder : IBackupProgressListener
        {
            /// <summary>
            /// Keeps only the latest state; progress values are dropped.
            /// </summary>
            public BackupState Last { get; private set; }

            public void Report(BackupState state, int progress)
            {
                Last = state;
            }
        }
    }
}
