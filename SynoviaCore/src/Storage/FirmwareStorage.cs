/*
 * Lists firmware updates from the licence and package pairs that StorageBase lists, parsing them
 * again on every Firmwares read rather than caching. Each licence file is parsed as KBF and its
 * data as a firmware install licence. The installed-licences storage is checked by licence Uuid.
 * Removing an update passes its package back to StorageBase, either for the licence or for the
 * package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;

namespace Synovia.Core.Storage
{
    /// <summary>
    /// Firmware licences and update packages under Firmware/Licenses/&lt;name&gt; and
    /// Firmware/Packages/&lt;name&gt;; downloads arrive under Firmware/Download.
    /// </summary>
    public class FirmwareStorage : StorageBase, IFirmwareStorage
    {
        private static readonly ILog Log = LogManager.GetLogger<FirmwareStorage>();

        public FirmwareStorage(IInternalStorage internalStorage, IKbfParser kbfParser, ILicenseDataParser licenseDataParser,
            IInstalledLicensesStorage installedLicensesStorage)
            : base(internalStorage, kbfParser, licenseDataParser, installedLicensesStorage)
        {
        }

        private string Root => Path.Combine(InternalStorage.FilesDir, "Firmware");

        protected override string LicensePath => Path.Combine(Root, "Licenses");

        protected override string PackagePath => Path.Combine(Root, "Packages");

        public override string LicenseDownloadPath => Path.Combine(Root, "Download", "Licenses");

        public override string PackageDownloadPath => Path.Combine(Root, "Download", "Packages");

        /// <summary>
        /// Read during each Firmwares access, so a change applies to the next read.
        /// </summary>
        public bool IgnoreInstalledLicenses { get; set; }

        /// <summary>
        /// The stored updates, without those whose licence is installed unless
        /// IgnoreInstalledLicenses is set.
        /// </summary>
        public IEnumerable<IFirmwareUpdate> Firmwares
        {
            get
            {
                var list = new List<IFirmwareUpdate>();
                foreach (var package in Packages)
                {
                    try
                    {
                        IKbfLicenseFile licenseFile;
                        using (var stream = File.OpenRead(package.LicenseFile))
                        {
                            licenseFile = KbfParser.ParseLicenseFile(stream, Path.GetFileName(package.LicenseFile));
                        }
                        var license = LicenseDataParser.ParseFirmwareInstallLicense(licenseFile.LicenseData);
                        // For example, with the flag false, a licence whose Uuid is already
                        // installed is skipped; with the flag true, the same package is listed.
                        if (IgnoreInstalledLicenses || !InstalledLicensesStorage.IsLicenseInstalled(license.Uuid))
                        {
                            // The constructor reads the release notes here, inside the try. A
                            // missing or unreadable notes file therefore throws IOException and
                            // that update is skipped.
                            list.Add(new FirmwareUpdate(package, licenseFile, license));
                        }
                    }
                    catch (Exception exception) when (exception is KbfException || exception is LicenseDataException || exception is IOException)
                    {
                        Log.Warn($"Skipping firmware update {package.LicenseFile}: {exception.Message}");
                    }
                }
                return list;
            }
        }

        public void RemoveLicense(IFirmwareUpdate firmwareUpdate)
        {
            // The cast only holds for updates this storage returned; any other IFirmwareUpdate
            // throws InvalidCastException.
            RemoveLicense(((FirmwareUpdate) firmwareUpdate).Package);
        }

        public void RemoveFirmware(IFirmwareUpdate firmwareUpdate)
        {
            // Passes the same package to RemovePackage instead of RemoveLicense.
            RemovePackage(((FirmwareUpdate) firmwareUpdate).Package);
        }

        /// <summary>
        /// Firmwares are parsed on every read, so nothing is cached to drop.
        /// </summary>
        protected override void OnPackagesUpdated()
        {
        }

        /// <summary>
        /// Downloaded firmware needs no handling before it is moved.
        /// </summary>
        protected override void OnDownloadFinished()
        {
        }

        private class FirmwareUpdate : IFirmwareUpdate
        {
            public FirmwareUpdate(Package package, IKbfLicenseFile licenseFile, IFirmwareInstallLicense license)
            {
                Package = package;
                InstallLicense = license;
                SerialNumber = licenseFile.SerialNumber;
                Family = licenseFile.ProductFamily;
                // Null when the package has no notes file. Otherwise the whole text is read once
                // here, not on each access.
                ReleaseNotes = package.ReleaseNoteFile == null ? null : File.ReadAllText(package.ReleaseNoteFile);
            }

            public Package Package { get; }
            public string FileName => Path.GetFileName(Package.PackageFile);
            /// <summary>
            /// Each read opens a new stream, which the caller must dispose.
            /// </summary>
            public Stream Data => File.OpenRead(Package.PackageFile);
            public IFirmwareInstallLicense InstallLicense { get; }
            public IEnumerable<IDeviceUpdate> DeviceUpdates => InstallLicense.DeviceUpdates;
            public string SerialNumber { get; }
            public ProductFamily Family { get; }
            public int LicenseCount => Package.LicenseCount;
            public string ReleaseNotes { get; }
        }
    }
}
