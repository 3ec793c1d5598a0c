using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;


namespace Synovia.Core.Storage
{
    /// <summary>
    /// Base class for different storage implementations.
    /// </summary>
    public abstract class StorageBase : IStorage
    {
        private static readonly ILog Log = LogManager.GetLogger<StorageBase>();

        /// <summary>
        /// Internal storage.
        /// </summary>
        protected readonly IInternalStorage InternalStorage;

        /// <summary>
        /// Kbf parser.
        /// </summary>
        protected readonly IKbfParser KbfParser;

        /// <summary>
        /// License data parser.
        /// </summary>
        protected readonly ILicenseDataParser LicenseDataParser;

        /// <summary>
        /// Storage implementation that tracks the installed licenses.
        /// </summary>
        protected readonly IInstalledLicensesStorage InstalledLicensesStorage;

        /// <summary>
        /// Packages parsed from the stored files.
        /// </summary>
        private IEnumerable<Package> packages;

        /// <summary>
        /// Path where the licenses are loaded.
        /// </summary>
        protected abstract string LicensePath { get; }

        /// <summary>
        /// Path where the packages are loaded.
        /// </summary>
        protected abstract string PackagePath { get; }

        /// <summary>
        /// Path where downloaded licenses are stored.
        /// </summary>
        public abstract string LicenseDownloadPath { get; }

        /// <summary>
        /// Path where downloaded packages are stored.
        /// </summary>
        public abstract string PackageDownloadPath { get; }

        /// <summary>
        /// Handle any necessary content update after packages have changed.
        /// </summary>
        protected abstract void OnPackagesUpdated();

        /// <summary>
        /// Called after download has finished.
        /// </summary>
        protected abstract void OnDownloadFinished();

        /// <summary>
        /// Creates a base storage instance.
        /// </summary>
        /// <param name="internalStorage">Internal storage instance.</param>
        /// <param name="kbfParser">Kbf parser instance.</param>
        /// <param name="licenseDataParser">License data parser.</param>
        /// <param name="installedLicensesStorage">Storage implementation that tracks the installed licenses.</param>
        protected StorageBase(IInternalStorage internalStorage, 
                              IKbfParser kbfParser,
                              ILicenseDataParser licenseDataParser,
                              IInstalledLicensesStorage installedLicensesStorage)
        {
            InternalStorage = internalStorage;
            KbfParser = kbfParser;
            LicenseDataParser = licenseDataParser;
            InstalledLicensesStorage = installedLicensesStorage;
        }

        /// <summary>
        /// Handles data after download has finished.
        /// </summary>
        /// <param name="success">True if download succeeded, otherwise false.</param>
        public void DownloadFinished(bool success)
        {
            // A failed download moves nothing, and its partial folders are still removed below.
            if (success)
            {
                // Runs before the move, while the downloaded folders are still under the download
                // paths.
                OnDownloadFinished();
                MoveDownloadsToFinalFolder();
                // The cached list is dropped only after the move, so the next read of Packages
                // parses the final folders.
                PackagesUpdated();
            }

            // Runs on success too, after the move, so then it deletes only folders that could not
            // be moved.
            DeletePartialDownloads();
        }

        private void MoveDownloadsToFinalFolder()
        {
            Log.Debug("Moving downloaded files to final folders");

            // Both download roots must exist. If either is missing, nothing is moved and the
            // cleanup deletes whatever was downloaded.
            if (Directory.Exists(LicenseDownloadPath) && Directory.Exists(PackageDownloadPath))
            {

                foreach (var directory in Directory.GetDirectories(LicenseDownloadPath))
                {
                    MoveDirectory(directory, LicensePath);
                }
            
                foreach (var directory in Directory.GetDirectories(PackageDownloadPath))
                {
                    MoveDirectory(directory, PackagePath);
                }
            }
        }

        /// <summary>
        /// Deletes any partially downloaded folders.
        /// </summary>
        public void DeletePartialDownloads()
        {
            Log.Debug("Deleting any partial downloads");

            if (Directory.Exists(LicenseDownloadPath))
            {
                foreach (var directory in Directory.GetDirectories(LicenseDownloadPath))
                {
                    Directory.Delete(directory, true);
                }
            }

            if (Directory.Exists(PackageDownloadPath))
            {
                foreach (var directory in Directory.GetDirectories(PackageDownloadPath))
                {
                    Directory.Delete(directory, true);
                }
            }
        }

        /// <summary>
        /// Moves one downloaded folder under destinationFolder and keeps its name, so a download
        /// folder named Foo becomes destinationFolder/Foo.
        /// </summary>
        private void MoveDirectory(string downloadPath, string destinationFolder)
        {
            // downloadPath is a directory path -> get last part (that essentially is the folder name)
            var folderName = new DirectoryInfo(downloadPath).Name;
            var destinationPath = Path.Combine(destinationFolder, folderName);

            try
            {
                // Creates the final root on first use, because Directory.Move needs the parent
                // folder to exist.
                Directory.CreateDirectory(destinationFolder);

                // Move all files and folder on the store
                Directory.Move(downloadPath, destinationPath);
            }
            catch (Exception ex)
            {
                // A failure, for example when a folder of that name is already installed, is only
                // logged. The folder stays in the download path and DeletePartialDownloads then
                // removes it.
                Log.Error($"Failed to move directory {downloadPath} to {destinationPath}, error: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes a single license.
        /// </summary>
        /// <param name="package">Package to remove.</param>
        protected void RemoveLicense(Package package)
        {
            Log.Debug("Removing license");
            // LicenseCount comes from the last parse, so a count of 1 means this file was the only
            // one in its license folder.
            File.Delete(package.LicenseFile);

            // If this was the last license -> delete also package.
            if (package.LicenseCount == 1)
            {
                Log.Debug("Last license removed, delete also package");
                RemovePackage(package);
            }
            else
            {
                PackagesUpdated();
            }
        }

        /// <summary>
        /// Removes whole package requiring same amount of licenses that the package allows.
        /// </summary>
        /// <param name="package">Package to remove.</param>
        protected void RemovePackage(Package package)
        {
            // Both folders belong to this package alone, so each is deleted with everything in it.
            string path = Path.GetDirectoryName(package.PackageFile);
            string licensePath = Path.GetDirectoryName(package.LicenseFile);

            Log.Debug("Deleting package dir and license dir");
            // GetDirectoryName returns null for a root or null path, and such a folder is skipped.
            if (path != null)
            {
                Directory.Delete(path, true);
            }

            if (licensePath != null)
            {
                Directory.Delete(licensePath, true);
            }

            PackagesUpdated();
        }

        /// <summary>
        /// Guards the cached list so that the lazy parse and PackagesUpdated do not interleave.
        /// </summary>
        private readonly object packagesLock = new object();
        protected IEnumerable<Package> Packages
        {
            get
            {
                lock (packagesLock)
                {
                    // Parses once and reuses the result until PackagesUpdated clears it.
                    if (packages == null)
                    {
                        packages = ParsePackages(LicensePath, PackagePath);
                    }
                    return packages;
                }
            }
        }

        /// <summary>
        /// Parses all packages from the given path.
        /// </summary>
        /// <param name="licensesPath">Path where the licenses reside.</param>
        /// <param name="packagesPath">Path where the packages reside.</param>
        /// <returns>Initialized packages (do not contain data from kbf files).</returns>
        static protected IEnumerable<Package> ParsePackages(string licensesPath, string packagesPath)
        {
            // Never returns null. If either root folder is missing, the list is empty.
            var list = new List<Package>();
            if (Directory.Exists(packagesPath) && Directory.Exists(licensesPath))
            {
                foreach (var licenseDir in Directory.GetDirectories(licensesPath))
                {
                    var licenseFiles = Directory.GetFiles(licenseDir);
                    // Whichever file comes first is used as the license file, and every file in
                    // the folder counts as a license.
                    var licenseFile = licenseFiles.FirstOrDefault();

                    // Name of the package (folder).
                    string packageName = Path.GetFileName(licenseDir.TrimEnd(Path.DirectorySeparatorChar));
                    // License and package folders pair up by name, so Licenses/Foo with three
                    // files and Packages/Foo/Foo.zip give one package with a license count of 3.
                    string packageDir = packagesPath + "/" + packageName;

                    if (Directory.Exists(packageDir))
                    {
                        var packageFile = Directory.GetFiles(packageDir).FirstOrDefault(x => x.EndsWith(".zip") || x.EndsWith(".kbf"));
                        var licenseInfoTxt = Directory.GetFiles(packageDir).FirstOrDefault(x => x.EndsWith(".txt"));

                        // An empty license folder, or a package folder without a .zip or .kbf file, yields
                        // no package. A package folder without a license folder is never listed,
                        // and the .txt file is optional.
                        if (licenseFile != null && packageFile != null)
                        {
                            list.Add(new Package(licenseFile, packageFile, licenseFiles.Length, licenseInfoTxt));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Occurs when there is any change.
        /// </summary>
        public event EventHandler<EventArgs> Updated;

        /// <summary>
        /// Clears cached packages.
        /// </summary>
        public void PackagesUpdated()
        {
            lock (packagesLock)
            {
                packages = null;
            }

            // The cache is cleared first, so subclass updates and event handlers that read
            // Packages get a fresh parse.
            OnPackagesUpdated();

            // Invoke the event.
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
