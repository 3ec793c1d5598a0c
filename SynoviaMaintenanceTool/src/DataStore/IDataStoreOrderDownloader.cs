/*
 * Contract for downloading a data store order from a URL with a cookie header. Progress is exposed
 * as an observable list of download items, and an OrderState is reported through
 * OrderStateChanged. SaveDownloadState and DownloadSavedOrderAsync work as a pair on a saved
 * download, while CancelDownload and Clean end or reset one.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using Synovia.Core.Downloader;

namespace Synovia.MaintenanceTool.DataStore
{
    public interface IDataStoreOrderDownloader
    {
        Task DownloadOrderAsync(string orderUrl, string cookieHeader);
        Task DownloadSavedOrderAsync();
        void CancelDownload();
        void SaveDownloadState();
        void Clean();

        OrderState OrderState { get; }
        IObservableList<IDownloadItem> Downloads { get; }

        event EventHandler<OrderStateChangedEventArgs> OrderStateChanged;
    }

    /// <summary>
    /// The values reported by the OrderState property and the OrderStateChanged event.
    /// </summary>
    public enum OrderState
    {
        Idle,
        Initializing,
        Downloading,
        Finished,
        Failed,
        Canceled
    }
}
