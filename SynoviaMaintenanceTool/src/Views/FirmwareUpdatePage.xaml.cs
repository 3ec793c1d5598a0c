/*
 * Shows the firmware update screen for the given view model: it clears device list selection,
 * blocks back navigation while an update runs, and shows or hides the release notes with a fade.
 * Dispose unhooks the list handler and drops the binding context.
 */
using System;
using Synovia.Core.FirmwareUpdate;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Views
{
    public partial class FirmwareUpdatePage : ContentPage, IDisposable
    {
        /// <summary>
        /// Same instance as BindingContext; Dispose clears only BindingContext, so this field still
        /// holds the view model afterwards.
        /// </summary>
        public FirmwareUpdateViewModel ViewModel;

        public FirmwareUpdatePage(FirmwareUpdateViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            ViewModel = viewModel;

            DeviceList.ItemSelected += OnItemSelected;
        }

        private static void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Disable selection of list items
            var listView = (ListView) sender;
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Reads the state from BindingContext, so it relies on Dispose not having run yet.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Disable back button during installation
            var state = ((FirmwareUpdateViewModel) BindingContext).State;
            // Returning true consumes the back press, so back navigation works only in Idle,
            // Done and Failed; every other state keeps the user on this page.
            return state != FirmwareUpdateState.Idle
                && state != FirmwareUpdateState.Done
                && state != FirmwareUpdateState.Failed;
        }

        public void Dispose()
        {
            DeviceList.ItemSelected -= OnItemSelected;
            BindingContext = null;
        }

        private void OnReleaseNoteButtonPressed(object sender, EventArgs e)
        {
            // Visibility doubles as the toggle state; the symbol is swapped to match.
            if (ReleaseNotesBlock.IsVisible)
            {
                ReleaseNoteToggle.Symbol = "÷";
                ReleaseNotesBlock.FadeTo(0, 250);
                ReleaseNotesBlock.IsVisible = false;
                return;
            }

            ReleaseNoteToggle.Symbol = "ù";
            // The block is made visible before fading in, so the fade can be seen.
            ReleaseNotesBlock.IsVisible = true;
            ReleaseNotesBlock.FadeTo(1, 500);
        }
    }
}
