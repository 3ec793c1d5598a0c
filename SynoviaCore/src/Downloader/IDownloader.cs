using System.Threading;
using System.Threading.Tasks;

namespace Synovia.Core.Downloader
{
    /// <summary>
    ///     Provides feature and firmware downloading.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        ///     Download given feature.
        /// </summary>
        /// <param name="downloadItem">Feature to download.</param>
        /// <param name="cookieHeader">Authentication cookie header.</param>
        /// <param name="cancellationToken">Can be used to cancel download.</param>
        /// <returns>True if download succeeded.</returns>
        Task<bool> DownloadFeatureAsync(IDownloadItem downloadItem, string cookieHeader, CancellationToken cancellationToken);

        /// <summary>
        ///     Download the license for the firmware.
        /// </summary>
        /// <param name="downloadItem">Firmware to download.</param>
        /// <param name="cookieHeader">Authentication cookie header.</param>
        /// <param name="cancellationToken">Can be used to cancel download.</param>
        /// <returns>True if download succeeded.</returns>
        Task<bool> DownloadFirmwareLicense(IDownloadItem downloadItem, string cookieHeader, CancellationToken cancellationToken);

        /// <summary>
        ///     Start firmware download.
        /// </summary>
        /// <param name="downloadItem">Firmware to download.</param>
        /// <param name="cookieHeader">Authentication cookie header.</param>
        /// <param name="downloadItemId">Will be set to the ID used by the downloader for downloading the package.</param>
        /// <returns>True if download succeeded.</returns>
        bool StartFirmwareDownloadAsync(IDownloadItem downloadItem, string cookieHeader, out long downloadItemId);

        /// <summary>
        ///     Check that the last downloading was successful.
        /// </summary>
        /// <param name="downloadId">Identifies the download.</param>
        /// <returns>True if the download was successful (not cancelled or failed), false otherwise.</returns>
        bool DownloadSuccessful(long downloadId);

        /// <summary>
        ///     Cancel firmware download if any download is in progress.
        /// </summary>
        void CancelFirmwareDownload();
    }
}
