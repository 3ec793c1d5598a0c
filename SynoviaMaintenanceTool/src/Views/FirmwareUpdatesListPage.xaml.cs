using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Views
{
    ///<summary>
    /// Page for the list of welding system's sw updates.
    ///</summary>
    public partial class FirmwareUpdatesListPage 
        : ContentPage,
            IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FirmwareUpdatesListPage( IFirmwareUpdatesListViewModel viewModel )
        {
            // InitializeComponent must run first: it creates FirmwareUpdateList and DeviceList
            // from the XAML, which are null until then.
            InitializeComponent();

            BindingContext = viewModel;

            // Selection is reset in each handler so tapping the same row again raises ItemSelected
            // again.
            FirmwareUpdateList.ItemSelected += OnItemSelected;
            DeviceList.ItemSelected += DeviceListOnItemSelected;
        }

        private void DeviceListOnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Firmware update selection handler.
        /// </summary>
        /// <param name="sender">The sender control (e.g. list).</param>
        /// <param name="args">The selected item.</param> 
        private void OnItemSelected( object sender, SelectedItemChangedEventArgs args )
        {
            ( (ListView)sender ).SelectedItem = null;
            ( args.SelectedItem as FirmwareUpdateViewModel )?.FirmwareUpdateSelectedCommand.Execute( null );
        }

        /// <summary>
        /// Unbind the button handler events so that garbage collection won't hog
        /// resources anymore.
        /// </summary>
        public void Dispose()
        {
            FirmwareUpdateList.ItemSelected -= OnItemSelected;
            DeviceList.ItemSelected -= DeviceListOnItemSelected;
            // Clearing BindingContext detaches the XAML bindings from the view model.
            BindingContext = null;
        }
    }
}
