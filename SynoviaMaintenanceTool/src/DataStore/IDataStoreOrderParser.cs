/*
 * Contracts for parsing an order's JSON text into an OrderDescription, and for a saved order that
 * keeps firmware and feature download items together with a cookie header.
 */
using System.Collections.Generic;

namespace Synovia.MaintenanceTool.DataStore
{
    public interface IDataStoreOrderParser
    {
        OrderDescription ParseDataStoreOrder(string orderJson);
    }

    public interface ISavedOrderDescription
    {
        /// <summary>
        /// Items use the DownloadItem type nested in DataStoreOrderDownloader, typed by the kind of
        /// order item they hold.
        /// </summary>
        IList<DataStoreOrderDownloader.DownloadItem<FirmwareOrderItem>> FirmwareOrders { get; }

        IList<DataStoreOrderDownloader.DownloadItem<FeatureOrderItem>> FeatureOrders { get; }

        string CookieHeader { get; }
    }
}
