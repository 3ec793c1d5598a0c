/*
 * Fetches items in two ways and tracks their state on the IDownloadItem. A feature download pulls
 * the licence and the package into memory over HTTP, extracts the licence archive into the licence
 * folder and writes the package bytes into a file in the package folder. Firmware is handed to the
 * background downloader, whose returned id is kept so CancelFirmwareDownload can stop the most
 * recent download. DownloadSuccessful queries that downloader by id.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.Core.Compression;
using Synovia.Core.Http;
using PCLStorage;

namespace Synovia.Core.Downloader
{
    public class Downloader : IDownloader
    {
        private static readonly ILog Log = LogManager.GetLogger<Downloader>();

        private readonly IHttpOperations httpOperations;
        private readonly IBackgroundDownloader backgroundDownloader;
        private readonly IFileSystem fileSystem;
        private readonly ICompression compression;
        /// <summary>
        /// Overwritten by every StartFirmwareDownloadAsync call, even a failed one, and 0 before
        /// the first call. Earlier background downloads can no longer be cancelled through this
        /// class.
        /// </summary>
        private long latestDownloadId;

        public Downloader(IHttpOperations httpOperations, IBackgroundDownloader backgroundDownloader, IFileSystem fileSystem, ICompression compression)
        {
            this.httpOperations = httpOperations;
            this.backgroundDownloader = backgroundDownloader;
            this.fileSystem = fileSystem;
            this.compression = compression;
        }

        public async Task<bool> DownloadFeatureAsync(IDownloadItem downloadItem, string cookieHeader, CancellationToken cancellationToken)
        {
            bool success = false;
            // The state ends as Finished only when both the licence extraction and the package
            // write succeed. Otherwise it ends as Failed.
            downloadItem.DownloadState = DownloadState.Downloading;
            Log.Debug($"Downloading feature {downloadItem.Name}");
            // Only HttpException is caught here. Any other exception leaves this method before the
            // final state is set, so the item stays Downloading.
            try
            {
                FileDownloadResult license = await this.httpOperations.DownloadFileAsync(
                    downloadItem.LicenseUrl, cancellationToken, null, cookieHeader, true).ConfigureAwait(false);
                // Only the package request is given the download item; the licence request passes
                // null in that slot.
                FileDownloadResult feature = await this.httpOperations.DownloadFileAsync(downloadItem.PackageUrl, cancellationToken, downloadItem, cookieHeader, true).ConfigureAwait(false);
                // Because of the &&, the package is written only if licence extraction succeeded.
                // Both downloads have already finished by then, so a failed extraction still costs
                // the full package transfer.
                success = await this.ExtractContentToDirectory(downloadItem.LicenseDownloadPath, license).ConfigureAwait(false) &&
                          await this.WriteContentToFile(downloadItem.PackageDownloadPath, feature).ConfigureAwait(false);
            }
            catch (HttpException exception)
            {
                Log.Warn($"Failed to download item: {exception.Message}");
            }
            downloadItem.DownloadState = success ? DownloadState.Finished : DownloadState.Failed;
            return success;
        }

        /// <summary>
        /// Reports failure as false instead of throwing. Folder creation errors and extraction
        /// errors are both logged and swallowed.
        /// </summary>
        private async Task<bool> ExtractContentToDirectory(string path, FileDownloadResult downloadResult)
        {
            bool success = false;
            try
            {
                IFolder directory = await this.CreateFolderAsync(path).ConfigureAwait(false);
                success = await this.compression.ExtractFileToFolderAsync(directory, downloadResult.Content).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Warn($"Failed to extract downloaded data: {exception.Message}");
            }
            return success;
        }

        /// <summary>
        /// The path names a folder, which is created if missing. The file inside it takes its name
        /// from the download result and receives the whole content buffer in one write.
        /// </summary>
        private async Task<bool> WriteContentToFile(string path, FileDownloadResult downloadResult)
        {
            bool success = false;
            try
            {
                IFolder pathToCreate = await this.CreateFolderAsync(path).ConfigureAwait(false);
                using (Stream stream = await pathToCreate.OpenFileWriteStreamAsync(downloadResult.FileName).ConfigureAwait(false))
                {
                    await stream.WriteAsync(downloadResult.Content, 0, downloadResult.Content.Length).ConfigureAwait(false);
                    success = true;
                }
            }
            catch (Exception exception)
            {
                Log.Warn($"Failed to write downloaded data to file: {exception.Message}");
            }
            return success;
        }

        /// <summary>
        /// OpenIfExists reuses a folder that an earlier attempt created, so a retry to the same
        /// path writes its files again.
        /// </summary>
        private async Task<IFolder> CreateFolderAsync(string path)
        {
            return await this.fileSystem.LocalStorage.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches and extracts only the licence and, unlike the feature path, does not change
        /// DownloadState.
        /// </summary>
        public async Task<bool> DownloadFirmwareLicense(IDownloadItem downloadItem, string cookieHeader, CancellationToken cancellationToken)
        {
            bool success = false;
            Log.Debug($"Downloading firmware license for {downloadItem.Name}");
            try
            {
                FileDownloadResult license = await this.httpOperations.DownloadFileAsync(
                    downloadItem.LicenseUrl, cancellationToken, null, cookieHeader, true).ConfigureAwait(false);
                success = await this.ExtractContentToDirectory(downloadItem.LicenseDownloadPath, license).ConfigureAwait(false);
            }
            catch (HttpException exception)
            {
                Log.Warn($"Failed to download firmware license: {exception.Message}");
            }
            return success;
        }

        public bool StartFirmwareDownloadAsync(IDownloadItem downloadItem, string cookieHeader, out long downloadId)
        {
            // The item is marked Downloading before the start attempt. On success this method
            // leaves it that way and never marks it Finished.
            downloadItem.DownloadState = DownloadState.Downloading;
            Log.Debug($"Downloading firmware {downloadItem.Name}");
            bool success = this.backgroundDownloader.StartPackageDownload(downloadItem, cookieHeader, out downloadId);
            this.latestDownloadId = downloadId;

            if (!success)
            {
                 downloadItem.DownloadState = DownloadState.Failed;
            }

            return success;
        }

        public bool DownloadSuccessful(long id)
        {
            // Takes an explicit id, so it can query any earlier download, not only the latest one.
            return this.backgroundDownloader.DownloadSuccessful(id);
        }

        public void CancelFirmwareDownload()
        {
            // Cancels only the download whose id was stored last.
            this.backgroundDownloader.CancelDownload(this.latestDownloadId);
        }
    }
}
