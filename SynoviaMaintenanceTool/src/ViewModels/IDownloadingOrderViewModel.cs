/*
 * Disposable view model contract for a page showing an order download. It exposes the download
 * item view models, the current OrderState, the page's INavigation, a cancel command and a
 * settable flag for a back-to-data-store button.
 */
using System;
using System.Windows.Input;
using DynamicData.Binding;
using Synovia.MaintenanceTool.DataStore;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IDownloadingOrderViewModel : IDisposable
    {
        ObservableCollectionExtended<DownloadItemViewModel> DownloadItems { get; }
        bool DisplayBackToDatastoreButton { get; set; }
        OrderState OrderState { get; }
        INavigation Navigation { get; }

        ICommand CancelCommand { get; }
    }
}
