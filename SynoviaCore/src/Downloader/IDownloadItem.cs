/*
 * A downloadable package with its license and release notes. It receives progress values through
 * IProgress, raises events when its state or progress changes, and keeps the id of its download.
 */
using System;

namespace Synovia.Core.Downloader
{
    public interface IDownloadItem : IProgress<double>
    {
        DownloadState DownloadState { get;  set; }

        double Progress { get; }

        string Name { get; }

        string PackageUrl { get; }

        string LicenseUrl { get; }

        string ReleaseNotes { get; }

        long DownloadId { get; set; }

        string PackageDownloadPath { get; }

        string LicenseDownloadPath { get; }

        event EventHandler<EventArgs> StateChanged;
        event EventHandler<EventArgs> ProgressChanged;
    }
}
