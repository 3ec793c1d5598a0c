/*
 * Declares a factory that creates a Xamarin.Forms page of type TPage for a given view model.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public interface IPageFactory
    {
        Page CreatePage<TPage, TViewModel>(TViewModel viewModel)
            where TPage : Page;
    }
}
