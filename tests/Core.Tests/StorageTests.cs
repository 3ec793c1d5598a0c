/*
 * Tests feature and firmware storage and the two downloaders against files in a temporary data
 * folder. The container holds only the storage, licence, HTTP, task, download and compression
 * modules. Tests write licence files and packages into numbered folders under the download paths
 * and call DownloadFinished to make the storage read them. They then check the listed features,
 * firmwares and orders. xUnit builds a new instance for each test, so each test gets its own
 * container and data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cloud;
using Synovia.Core.BackgroundDownloader;
using Synovia.Core.Compression;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Downloader;
using Synovia.Core.Http;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Xunit;

namespace Synovia.Core.Tests
{
    public class StorageTests
    {
        private readonly IContainer container;

        public StorageTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<StorageModule>();
            builder.RegisterModule<KbfModule>();
            builder.RegisterModule<LicenseDataModule>();
            builder.RegisterModule<HttpModule>();
            builder.RegisterModule<TaskModule>();
            builder.RegisterModule<DownloaderModule>();
            builder.RegisterModule<CompressionModule>();
            builder.RegisterModule<BackgroundDownloaderModule>();
            // A new provider means a new empty data folder for this test class instance.
            builder.RegisterInstance(new TestContextProvider()).As<IContextProvider>();
            container = builder.Build();
        }

        /// <summary>
        /// A feature licence for serial SN100 with feature id 7, function 7, curve 0x1A and time
        /// curve 0x2B; each call gets its own uuid.
        /// </summary>
        private static byte[] FeatureLicence(Guid uuid) => LicenseFiles.LicenseKbf("SN100", "Pulse",
            LicenseFiles.FeatureLicenseData(uuid, SerialNumberType.WeldingMachine, 7, "Pulse", "Pulse welding",
                new byte[] { 7 }, new byte[0], new uint[] { 0x1A }, new uint[] { 0x2B }));

        /// <summary>
        /// A firmware licence for one wire feeder update; its uuid is what MarkLicenseInstalled
        /// matches later.
        /// </summary>
        private static byte[] FirmwareLicence(Guid uuid) => LicenseFiles.LicenseKbf("SN100", "Update",
            LicenseFiles.FirmwareLicenseData(uuid, SerialNumberType.WeldingMachine, "Update 2",
                new[] { (HemiDeviceType.WireFeeder, "2.0.0", "1.1") }));

        /// <summary>
        /// Mirrors the download layout: licence files go in the folder under LicenseDownloadPath,
        /// and one package with text content goes in the same-named folder under
        /// PackageDownloadPath.
        /// </summary>
        private static void Place(IStorage storage, string folder, string packageName, params (string name, byte[] data)[] licences)
        {
            Directory.CreateDirectory(Path.Combine(storage.LicenseDownloadPath, folder));
            foreach (var licence in licences)
            {
                File.WriteAllBytes(Path.Combine(storage.LicenseDownloadPath, folder, licence.name), licence.data);
            }
            Directory.CreateDirectory(Path.Combine(storage.PackageDownloadPath, folder));
            File.WriteAllText(Path.Combine(storage.PackageDownloadPath, folder, packageName), "package");
        }

        [Fact]
        public void DownloadedFeatureIsListedAndBecomesOneOrder()
        {
            var storage = container.Resolve<IFeatureStorage>();
            bool updated = false;
            storage.Updated += (s, e) => updated = true;
            Place(storage, "1_pulse", "pulse.zip", ("a.kbf", FeatureLicence(Guid.NewGuid())), ("b.kbf", FeatureLicence(Guid.NewGuid())));

            storage.DownloadFinished(true);

            // The two licence files in one folder merge into one feature with LicenseCount 2, and
            // a single order holds it.
            var feature = Assert.Single(storage.Features);
            Assert.Equal(7U, feature.FeatureId);
            Assert.Equal(2, feature.LicenseCount);
            Assert.Equal("SN100", feature.SerialNumber);
            Assert.Equal(new byte[] { 7 }, feature.Functions.Select(f => f.Id));
            Assert.Equal("WisePulse", feature.Functions.Single().Name);
            Assert.Equal(0x2BU, feature.TimeCurves.Single().Id);
            Assert.True(feature.TimeBased);
            Assert.Equal("pulse.zip", feature.FeatureFileName);
            // FeatureData opens the package file; disposing it releases the file before later
            // steps.
            using (var data = feature.FeatureData)
            {
                Assert.Equal("package", new StreamReader(data).ReadToEnd());
            }
            Assert.True(updated);
            var order = Assert.Single(container.Resolve<IOrderStorage>().Orders.Items);
            Assert.Equal(7U, order.Features.Single().FeatureId);
            Assert.Equal(2, order.Features.Single().LicenseCount);

            // After removal the feature is still listed, with the count down from 2 to 1.
            storage.RemoveFeature(feature);
            Assert.Equal(1, Assert.Single(storage.Features).LicenseCount);
        }

        [Fact]
        public void InstalledFirmwareLicenceIsLeftOut()
        {
            var storage = container.Resolve<IFirmwareStorage>();
            var installed = Guid.NewGuid();
            Place(storage, "1_old", "firmware.kbf", ("old.kbf", FirmwareLicence(installed)));
            Place(storage, "2_new", "firmware.kbf", ("new.kbf", FirmwareLicence(Guid.NewGuid())));
            // The release notes file is named from the licence name Update, and it sits beside the
            // package.
            File.WriteAllText(Path.Combine(storage.PackageDownloadPath, "2_new", "Update-release_notes.txt"), "Notes");
            storage.DownloadFinished(true);
            // Marked after DownloadFinished, so the filter must apply when Firmwares is read, not
            // when files are loaded.
            container.Resolve<IInstalledLicensesStorage>().MarkLicenseInstalled(installed);

            var update = Assert.Single(storage.Firmwares);
            Assert.Equal("Notes", update.ReleaseNotes);
            Assert.Equal("Update 2", update.InstallLicense.FirmwareUpdateName);
            Assert.Equal(HemiDeviceType.WireFeeder, update.DeviceUpdates.Single().DeviceType);
            storage.IgnoreInstalledLicenses = true;
            // With installed licences no longer filtered, both updates are listed.
            Assert.Equal(2, storage.Firmwares.Count());
        }

        [Fact]
        public void FailedDownloadRemovesPartialFiles()
        {
            var storage = container.Resolve<IFeatureStorage>();
            Place(storage, "1_pulse", "pulse.zip", ("a.kbf", FeatureLicence(Guid.NewGuid())));

            // A failed download deletes the placed folders under both paths, leaving no features
            // or orders.
            storage.DownloadFinished(false);

            Assert.Empty(Directory.GetDirectories(storage.LicenseDownloadPath));
            Assert.Empty(Directory.GetDirectories(storage.PackageDownloadPath));
            Assert.Empty(storage.Features);
            Assert.Empty(container.Resolve<IOrderStorage>().Orders.Items);
        }

        [Fact]
        public async Task DownloaderFetchesLicenceZipAndPackage()
        {
            byte[] zip = LicenseFiles.Zip(("pulse.kbf", FeatureLicence(Guid.NewGuid())), ("pulse2.kbf", FeatureLicence(Guid.NewGuid())));
            bool cutShort = true;
            using var server = new LocalHttpServer(context =>
            {
                // Paths containing licence get the zip; any other path gets three fixed bytes.
                byte[] body = context.Request.Url.AbsolutePath.Contains("licence") ? zip : new byte[] { 1, 2, 3 };
                // The first licence zip breaks off in its second entry.
                context.Response.OutputStream.Write(body, 0, cutShort && body == zip ? zip.Length / 2 + 20 : body.Length);
            });
            var storage = container.Resolve<IFeatureStorage>();
            var item = new TestDownloadItem
            {
                Name = "Pulse",
                LicenseUrl = server.Url + "licence/1",
                PackageUrl = server.Url + "packages/pulse.zip",
                LicenseDownloadPath = Path.Combine(storage.LicenseDownloadPath, "1_pulse"),
                PackageDownloadPath = Path.Combine(storage.PackageDownloadPath, "1_pulse")
            };

            // The truncated zip makes the download return false and leaves the item Failed.
            Assert.False(await container.Resolve<IDownloader>().DownloadFeatureAsync(item, "session=1", CancellationToken.None));
            Assert.Equal(DownloadState.Failed, item.DownloadState);
            // A retry writes into the folders the failed attempt created.
            cutShort = false;
            // Same item and same folders; with the full zip the download now succeeds.
            Assert.True(await container.Resolve<IDownloader>().DownloadFeatureAsync(item, "session=1", CancellationToken.None));

            Assert.Equal(DownloadState.Finished, item.DownloadState);
            Assert.True(File.Exists(Path.Combine(item.LicenseDownloadPath, "pulse.kbf")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(item.PackageDownloadPath, "pulse.zip")));
            // The zip's two licences are for one feature, so the storage lists a single feature.
            storage.DownloadFinished(true);
            Assert.Single(storage.Features);
        }
    }
}
