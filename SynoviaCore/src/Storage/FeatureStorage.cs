/*
 * Builds feature objects from the licence and package pairs that StorageBase lists, parsing each
 * licence file as KBF and its data as a feature install licence. The list is built on the first
 * Features read and kept until OnPackagesUpdated drops it, with both steps under one lock.
 * Finished downloads are parsed the same way and handed to the order storage as a single order.
 * Packages whose files cannot be read or parsed are logged and left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging;
using Synovia.Core.Features;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;

namespace Synovia.Core.Storage
{
    /// <summary>
    /// Feature licences and their packages under Features/Licenses/&lt;name&gt; and
    /// Features/Packages/&lt;name&gt;; downloads arrive under Features/Download.
    /// </summary>
    public class FeatureStorage : StorageBase, IFeatureStorage
    {
        private static readonly ILog Log = LogManager.GetLogger<FeatureStorage>();

        private readonly IOrderStorage orderStorage;
        private readonly object featuresLock = new object();
        /// <summary>
        /// Null means not built yet or dropped; it is only read or written under featuresLock.
        /// </summary>
        private List<Feature> features;

        public FeatureStorage(IInternalStorage internalStorage, IKbfParser kbfParser, ILicenseDataParser licenseDataParser,
            IInstalledLicensesStorage installedLicensesStorage, IOrderStorage orderStorage)
            : base(internalStorage, kbfParser, licenseDataParser, installedLicensesStorage)
        {
            this.orderStorage = orderStorage;
        }

        private string Root => Path.Combine(InternalStorage.FilesDir, "Features");

        protected override string LicensePath => Path.Combine(Root, "Licenses");

        protected override string PackagePath => Path.Combine(Root, "Packages");

        public override string LicenseDownloadPath => Path.Combine(Root, "Download", "Licenses");

        public override string PackageDownloadPath => Path.Combine(Root, "Download", "Packages");

        public IEnumerable<IFeature> Features
        {
            get
            {
                lock (featuresLock)
                {
                    // The cached list itself is returned. A package that failed to parse stays
                    // missing until the cache is dropped and rebuilt.
                    return features ?? (features = CreateFeatures(Packages));
                }
            }
        }

        public void RemoveFeature(IFeature feature)
        {
            // The cast only holds for features this storage created; any other IFeature throws
            // InvalidCastException.
            RemoveLicense(((Feature) feature).Package);
        }

        protected override void OnPackagesUpdated()
        {
            lock (featuresLock)
            {
                // Dropping the list makes the next Features read parse the files from disk again.
                features = null;
            }
        }

        /// <summary>
        /// The downloaded features become one order.
        /// </summary>
        protected override void OnDownloadFinished()
        {
            // Wait blocks until the order is stored, and a failure arrives as AggregateException.
            // Downloaded features that fail to parse are left out of the order.
            orderStorage.AddOrderAsync(CreateFeatures(ParsePackages(LicenseDownloadPath, PackageDownloadPath)).Cast<IFeature>().ToList()).Wait();
        }

        private List<Feature> CreateFeatures(IEnumerable<Package> packages)
        {
            var list = new List<Feature>();
            foreach (var package in packages)
            {
                try
                {
                    IKbfLicenseFile licenseFile;
                    // The stream is closed once the licence is parsed. The feature reopens the
                    // files later through its stream properties.
                    using (var stream = File.OpenRead(package.LicenseFile))
                    {
                        licenseFile = KbfParser.ParseLicenseFile(stream, Path.GetFileName(package.LicenseFile));
                    }
                    list.Add(new Feature(package, licenseFile, LicenseDataParser.ParseFeatureInstallLicense(licenseFile.LicenseData)));
                }
                catch (Exception exception) when (exception is KbfException || exception is LicenseDataException || exception is IOException)
                {
                    Log.Warn($"Skipping feature {package.LicenseFile}: {exception.Message}");
                }
            }
            return list;
        }

        private class Feature : IFeature
        {
            public Feature(Package package, IKbfLicenseFile licenseFile, IFeatureInstallLicense license)
            {
                Package = package;
                InstallLicense = license;
                SerialNumber = licenseFile.SerialNumber;
                Functions = license.Functions.Select(id => new Function(id, FeatureInstallationResponseParser.GetFunctionName(id))).ToList();
                TimeFunctions = license.TimeFunctions.Select(id => new Function(id, FeatureInstallationResponseParser.GetFunctionName(id))).ToList();
                // Curves have no name lookup, so their id in upper-case hex serves as the name;
                // for example, 255 becomes "FF".
                Curves = license.Curves.Select(id => new Curve(id, id.ToString("X"))).ToList();
                TimeCurves = license.TimeCurves.Select(id => new Curve(id, id.ToString("X"))).ToList();
            }

            public Package Package { get; }
            public string FeatureFileName => Path.GetFileName(Package.PackageFile);
            /// <summary>
            /// Each read opens a new stream, which the caller must dispose.
            /// </summary>
            public Stream FeatureData => File.OpenRead(Package.PackageFile);
            public string LicenseFileName => Path.GetFileName(Package.LicenseFile);
            public Stream LicenseData => File.OpenRead(Package.LicenseFile);
            public IFeatureInstallLicense InstallLicense { get; }
            public uint FeatureId => InstallLicense.FeatureId;
            /// <summary>
            /// True when the licence lists at least one time function or time curve.
            /// </summary>
            public bool TimeBased => TimeFunctions.Any() || TimeCurves.Any();
            public IEnumerable<Function> Functions { get; }
            public IEnumerable<Function> TimeFunctions { get; }
            public IEnumerable<Curve> Curves { get; }
            public IEnumerable<Curve> TimeCurves { get; }
            public int LicenseCount => Package.LicenseCount;
            public string SerialNumber { get; }
        }
    }
}
