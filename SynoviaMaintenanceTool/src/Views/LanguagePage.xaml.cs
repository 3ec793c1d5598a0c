/*
 * Shows a language list bound to the supplied view model and clears each selection as soon as it
 * is made; Dispose detaches that handler and drops the binding.
 */
using System;
using Xamarin.Forms;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool.Views
{
    public partial class LanguagePage : ContentPage, IDisposable
    {
        public LanguagePage(LanguageListViewModel viewModel)
        {
            this.InitializeComponent();
            BindingContext = viewModel;

            LanguageList.ItemSelected += OnItemSelected;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Resetting selection keeps rows from staying highlighted and lets tapping the same
            // item again fire selection anew.
            LanguageList.SelectedItem = null;
        }

        public void Dispose()
        {
            LanguageList.ItemSelected -= OnItemSelected;
            this.BindingContext = null;
        }
    }
}
