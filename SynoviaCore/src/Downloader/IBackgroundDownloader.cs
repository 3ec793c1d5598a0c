/*
 * Starts package downloads identified by a returned id, which later success checks and
 * cancellation use.
 */
namespace Synovia.Core.Downloader
{
    public interface IBackgroundDownloader
    {
        bool StartPackageDownload(IDownloadItem downloadItem, string cookieHeader, out long downloadId);
        bool DownloadSuccessful(long downloadId);
        void CancelDownload(long downloadId);
    }
}
