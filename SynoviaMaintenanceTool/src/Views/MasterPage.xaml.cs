/*
 * Displays the master menu list bound to the supplied view model, passing each tapped item to the
 * view model and then clearing the list's selection.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage, IDisposable
    {
        readonly MasterPageViewModel viewModel;

        public MasterPage(MasterPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            this.viewModel = viewModel;
            ItemsListView.ItemSelected += ItemsListViewOnItemSelected;
        }

        void ItemsListViewOnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            viewModel.OnItemSelected((MasterPageItemViewModel)args.SelectedItem);
            // Clearing the highlight lets the same row be tapped again and still raise
            // ItemSelected.
            ItemsListView.SelectedItem = null;
        }

        public void Dispose()
        {
            // Detaching the binding context releases the page's bindings to the view model.
            BindingContext = null;
        }
    }
}
