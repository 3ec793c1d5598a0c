/*
 * Turns order JSON into an OrderDescription using Json.NET. Items are sorted by their type into
 * the feature list or the firmware list and mapped by ToObject, which checks that each has both
 * URLs. Null input, malformed JSON and invalid casts are wrapped in a DataStoreOrderException that
 * keeps the cause. A DataStoreOrderException thrown inside does not match the filter and passes
 * through unchanged. The first bad item aborts the parse, so no partial order is returned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Synovia.MaintenanceTool.DataStore
{
    /// <summary>
    /// Reads an order file: {"items": [{"type": "feature" | "firmware", "name", "packageUrl",
    /// "licenseUrl", "releaseNotes"}]}. Anything else throws DataStoreOrderException.
    /// </summary>
    public class DataStoreOrderParser : IDataStoreOrderParser
    {
        public OrderDescription ParseDataStoreOrder(string orderJson)
        {
            try
            {
                // JSON that is not an object fails in JObject.Parse. A missing "items", or an
                // "items" that is not an array, becomes null and throws.
                var items = JObject.Parse(orderJson ?? throw new ArgumentNullException(nameof(orderJson)))["items"] as JArray
                            ?? throw new DataStoreOrderException("The order has no items");
                var order = new OrderDescription();
                // An empty array gives an order with both lists empty.
                foreach (var item in items)
                {
                    // Type names are case-sensitive: a missing "type" casts to null, and "Feature"
                    // or null both reach the default branch.
                    switch ((string) item["type"])
                    {
                        case "feature":
                            order.FeatureOrders.Add(Read<FeatureOrderItem>(item));
                            break;
                        case "firmware":
                            order.FirmwareOrders.Add(Read<FirmwareOrderItem>(item));
                            break;
                        default:
                            throw new DataStoreOrderException($"Unknown order item type '{item["type"]}'");
                    }
                }
                return order;
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentNullException || exception is InvalidCastException)
            {
                throw new DataStoreOrderException("The order could not be read", exception);
            }
        }

        private static T Read<T>(JToken item) where T : OrderItem
        {
            var orderItem = item.ToObject<T>();
            // Empty strings count as missing. Name and ReleaseNotes are not checked, so Name may
            // be null in the message.
            if (string.IsNullOrEmpty(orderItem.PackageUrl) || string.IsNullOrEmpty(orderItem.LicenseUrl))
            {
                throw new DataStoreOrderException($"Order item '{orderItem.Name}' lacks its package or licence");
            }
            return orderItem;
        }
    }
}
