/*
 * Reads a JSON object with FeatureOrders, FirmwareOrders and CookieHeader into the downloader's
 * saved order type. Every list entry is rebuilt through the DownloadItem constructor from six
 * properties. A missing or non-array list becomes an empty list, and a missing CookieHeader
 * becomes null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Synovia.Core.Downloader;

namespace Synovia.MaintenanceTool.DataStore
{
    /// <summary>
    /// Rebuilds the download state that DataStoreOrderDownloader.GetOrderState saved; null when
    /// nothing (or nothing readable) was saved.
    /// </summary>
    public class SavedOrderDescriptionParser
    {
        public ISavedOrderDescription ParseSavedOrder(string savedOrder)
        {
            // Null and empty input return null without parsing.
            if (string.IsNullOrEmpty(savedOrder))
            {
                return null;
            }
            try
            {
                var saved = JObject.Parse(savedOrder);
                return new DataStoreOrderDownloader.SavedOrderDescription
                {
                    FeatureOrders = Items<FeatureOrderItem>(saved["FeatureOrders"]),
                    FirmwareOrders = Items<FirmwareOrderItem>(saved["FirmwareOrders"]),
                    CookieHeader = (string) saved["CookieHeader"]
                };
            }
            catch (JsonException)
            {
                // Malformed JSON also returns null, so callers see it exactly like an order that
                // was never saved.
                return null;
            }
        }

        private static IList<DataStoreOrderDownloader.DownloadItem<T>> Items<T>(JToken items) where T : OrderItem
        {
            // Property names are matched case-sensitively and must be the names the saving side
            // wrote.
            return (items as JArray ?? new JArray()).Select(item => new DataStoreOrderDownloader.DownloadItem<T>(
                item["OrderItem"].ToObject<T>(),
                (long) item["DownloadId"],
                item["DownloadState"].ToObject<DownloadState>(),
                (double) item["Progress"],
                (string) item["PackageDownloadPath"],
                (string) item["LicenseDownloadPath"])).ToList();
        }
    }
}
