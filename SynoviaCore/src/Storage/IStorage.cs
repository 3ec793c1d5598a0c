using System;

namespace Synovia.Core.Storage
{
    public interface IStorage
    {
        string LicenseDownloadPath { get; }
        string PackageDownloadPath { get; }
        /// <summary>
        /// Reports the outcome of a download into the download paths.
        /// </summary>
        void DownloadFinished(bool success);
        void PackagesUpdated();

        /// <summary>
        /// Raised when stored content changes.
        /// </summary>
        event EventHandler<EventArgs> Updated;
    }
}
