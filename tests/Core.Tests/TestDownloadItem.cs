/*
 * A plain IDownloadItem for downloader tests. Every property can be set except Progress, which
 * only Report changes and then announces through ProgressChanged.
 */
using System;
using Synovia.Core.Downloader;

namespace Synovia.Core.Tests
{
    /// <summary>
    /// Test helper: a download item with settable fields.
    /// </summary>
    public class TestDownloadItem : IDownloadItem
    {
        public DownloadState DownloadState { get; set; }
        public double Progress { get; private set; }
        public string Name { get; set; }
        public string PackageUrl { get; set; }
        public string LicenseUrl { get; set; }
        public string ReleaseNotes { get; set; }
        /// <summary>
        /// -1 means no download id yet; a test sets a known id to resume a running download.
        /// </summary>
        public long DownloadId { get; set; } = -1;
        public string PackageDownloadPath { get; set; }
        public string LicenseDownloadPath { get; set; }
        public event EventHandler<EventArgs> StateChanged;
        public event EventHandler<EventArgs> ProgressChanged;

        public void Report(double value)
        {
            Progress = value;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
