/*
 * Shows a list bound to the connection-list view model and clears the list's selection after every
 * pick. Dispose unhooks that handler and drops the binding context.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionListPage : ContentPage, IDisposable
    {
        public ConnectionListPage(ConnectionListViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
            // ConnectionList exists only after InitializeComponent, so subscribing must come after
            // it.
            ConnectionList.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Static because it acts only on the sender list.
        /// </summary>
        static void OnItemSelected(Object sender, SelectedItemChangedEventArgs args)
        {
            ((ListView) sender).SelectedItem = null;
        }

        public void Dispose()
        {
            ConnectionList.ItemSelected -= OnItemSelected;
            BindingContext = null;
        }
    }
}
