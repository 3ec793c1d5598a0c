/*
 * Page that takes its view model through the constructor, binds to it, and drops that binding when
 * disposed.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MainPage : ContentPage, IDisposable
    {
        public MainPage(MainPageViewModel viewModel)
        {
            InitializeComponent();
            
            BindingContext = viewModel;
        }
        public void Dispose()
        {
            // Clearing the context releases the page's reference to the view model.
            BindingContext = null;
        }
    }
}
