/*
 * Order store that exposes orders as a DynamicData observable list. Orders are added from a
 * feature list and can be marked installed per order (by feature IDs) or per single feature. All
 * changes, including clearing, are asynchronous.
 */
using DynamicData;
using Synovia.Core.Features;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.Storage
{
    public interface IOrderStorage
    {
        IObservableList<IOrder> Orders { get; }
        Task AddOrderAsync(IList<IFeature> features);
        Task OrderFeaturesInstalled(IOrder order, IEnumerable<uint> featureIds);
        Task SingleFeatureInstalled(IFeature feature);
        Task ClearOrders();
    }
}
