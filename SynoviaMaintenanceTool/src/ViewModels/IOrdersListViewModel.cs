/*
 * Declares a view model that exposes orders in grouped form, together with an order count.
 */
using DynamicData.Binding;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IOrdersListViewModel
    {
        ObservableCollectionExtended<ExtendedGroup<IOrderViewModel>> Orders { get; }
        int OrdersCount { get; }
    }
}
