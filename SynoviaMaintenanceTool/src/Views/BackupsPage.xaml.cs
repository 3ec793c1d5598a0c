/*
 * Code-behind for a XAML page that binds an injected backups view model and clears each list
 * selection as soon as it is made.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupsPage : ContentPage, IDisposable
    {
        public BackupsPage(IBackupsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            BackupsList.ItemSelected += OnItemSelected;
        }

        /// <summary>
        /// Resetting SelectedItem to null lets the same row be tapped again.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            ((ListView) sender).SelectedItem = null;
        }

        public void Dispose()
        {
            // Detaches the handler attached in the constructor.
            BackupsList.ItemSelected -= OnItemSelected;
        }
    }
}
