/*
 * Shows firmware updates from the given view model. List selections are cleared at once so rows
 * never stay highlighted, and a button toggles a release-notes block with a fade. Dispose undoes
 * the constructor's wiring.
 */
using System;
using Xamarin.Forms;

using Synovia.MaintenanceTool.ViewModels;
using ReactiveUI;

namespace Synovia.MaintenanceTool.Views
{
    public partial class FirmwareUpdateOfflinePage : ContentPage, IDisposable
    {
        public FirmwareUpdateOfflinePage(FirmwareUpdateViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            UpdatesList.ItemSelected += OnItemSelected;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Resetting the selection lets the same row be tapped again.
            UpdatesList.SelectedItem = null;
        }

        public void Dispose()
        {
            // Detaches the handler added in the constructor and drops the view model.
            UpdatesList.ItemSelected -= OnItemSelected;
            BindingContext = null;
        }

        private void OnReleaseNoteButtonPressed(Object sender, EventArgs e)
        {
            if (ReleaseNotesBlock.IsVisible)
            {
                ReleaseNoteToggle.Symbol = "\xF7";
                ReleaseNotesBlock.FadeTo(0, 250);
                ReleaseNotesBlock.IsVisible = false;
            }
            else
            {
                ReleaseNoteToggle.Symbol = "\xF9";
                // Made visible before fading in so the fade can be seen.
                ReleaseNotesBlock.IsVisible = true;
                ReleaseNotesBlock.FadeTo(1, 500);
            }
        }
    }
}
