/*
 * Binds the injected view model to a Xamarin.Forms page and clears the list's selection after
 * every pick so no row stays highlighted. Dispose undoes the event hookup and the binding.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolsPage : ContentPage, IDisposable
    {
        public ToolsPage(ToolsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            ToolsListView.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Clearing the selection means tapping the same row again still counts as a change and
        /// raises ItemSelected.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            ((ListView)sender).SelectedItem = null;
        }

        public void Dispose()
        {
            ToolsListView.ItemSelected -= OnItemSelected;
            BindingContext = null;
        }
    }
}
