using System.Collections.Generic;

namespace Synovia.MaintenanceTool.DataStore
{
    /// <summary>
    /// A data store order: its feature licences and its firmware updates.
    /// </summary>
    public class OrderDescription
    {
        public IList<FeatureOrderItem> FeatureOrders { get; } = new List<FeatureOrderItem>();

        public IList<FirmwareOrderItem> FirmwareOrders { get; } = new List<FirmwareOrderItem>();
    }
}
