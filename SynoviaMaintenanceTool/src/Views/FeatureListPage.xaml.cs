/*
 * Binds the supplied view model to the page, turns a tap on a list row into that row's
 * SelectedCommand, and undoes both on disposal.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeatureListPage : IDisposable
    {
        public FeatureListPage(IFeaturesListViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            LicensesList.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Runs the command only when the item is an ILicenseViewModel, then clears the selection
        /// so the same row can be tapped again; the clear fires this event again with a null item,
        /// which the null check skips.
        /// </summary>
        private static void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            (args.SelectedItem as ILicenseViewModel)?.SelectedCommand.Execute(null);
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Reverses the constructor's subscription and binding.
        /// </summary>
        public void Dispose()
        {
            LicensesList.ItemSelected -= OnItemSelected;
            BindingContext = null;
        }
    }
}
