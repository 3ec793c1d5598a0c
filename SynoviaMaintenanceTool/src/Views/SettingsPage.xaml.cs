/*
 * Settings screen that fills a picker with the view model's data store options, preselects the
 * current address and writes each user choice back to the view model.
 */
using System;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Views
{
	public partial class SettingsPage : ContentPage, IDisposable
	{
		private SettingsViewModel ViewModel => BindingContext as SettingsViewModel;

		public SettingsPage(SettingsViewModel vm)
		{
			BindingContext = vm;

			InitializeComponent();

			foreach (var option in vm.DataStoreOptions)
			{
				DataStorePicker.Items.Add(option);
			}

			// If the current address is not among the options, IndexOf gives -1 and nothing is
			// selected.
			DataStorePicker.SelectedIndex = vm.DataStoreOptions.IndexOf(vm.DataStoreAddress);
			// Subscribing after the preselection keeps it from writing back to the view model.
			DataStorePicker.SelectedIndexChanged += DataStorePickerOnSelectedIndexChanged;
		}

		private void DataStorePickerOnSelectedIndexChanged(object sender, EventArgs args)
		{
			// -1 means no selection and would not index Items.
			if (DataStorePicker.SelectedIndex != -1)
			{
				ViewModel.DataStoreAddress = DataStorePicker.Items[DataStorePicker.SelectedIndex];
			}
		}

		public void Dispose()
		{
			DataStorePicker.SelectedIndexChanged -= DataStorePickerOnSelectedIndexChanged;

			BindingContext = null;
		}
	}
}
