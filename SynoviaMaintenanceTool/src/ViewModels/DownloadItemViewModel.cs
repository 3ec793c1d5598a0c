/*
 * Wraps one download item for binding: FileName and Progress are read straight from the item, and
 * each ProgressChanged event becomes a Progress change notice through MainThreadRunner. The owner
 * must call Dispose to detach that handler.
 */
using System;
using Synovia.Core.Downloader;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// One file of an order download and its progress.
    /// </summary>
    public class DownloadItemViewModel : BaseViewModel, IDisposable
    {
        private readonly IDownloadItem downloadItem;

        public DownloadItemViewModel(IDownloadItem downloadItem)
        {
            this.downloadItem = downloadItem;
            // The item holds this handler, and so keeps this view model reachable, until Dispose
            // removes it.
            downloadItem.ProgressChanged += OnProgressChanged;
        }

        public string FileName => downloadItem.Name;

        public double Progress => downloadItem.Progress;

        public void Dispose()
        {
            downloadItem.ProgressChanged -= OnProgressChanged;
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            MainThreadRunner.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(Progress)));
        }
    }
}
