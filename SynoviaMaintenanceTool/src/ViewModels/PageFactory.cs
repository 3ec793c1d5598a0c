/*
 * Creates a page of the given type by reflection, passing the view model to its constructor when
 * it is not null and otherwise using the parameterless constructor.
 */
using System;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class PageFactory : IPageFactory
    {
        public Page CreatePage<TPage, TViewModel>(TViewModel viewModel) where TPage : Page
        {
            if (viewModel != null)
            {
                // TPage needs a public constructor that accepts the view model; Activator throws
                // when none matches.
                return (Page) Activator.CreateInstance(typeof(TPage), viewModel);
            }

            return Activator.CreateInstance<TPage>();
        }
    }
}
