/*
 * Shows a web view whose URL-loading decisions come from the view model, and passes each
 * navigation's cookie header back to that view model. Disposing clears the binding context, after
 * which cookie headers are dropped.
 */
using Common.Logging;
using Synovia.MaintenanceTool.Controls;
using Synovia.MaintenanceTool.ViewModels;
using System;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Views
{
	public partial class DataStorePage : ContentPage, IDisposable
	{
		readonly ILog log = LogManager.GetLogger<DataStorePage>();

		public DataStorePage(DataStoreViewModel viewModel)
		{
			InitializeComponent();

			BindingContext = viewModel;
			WebView.ShouldOverrideUrlLoading = viewModel.ShouldOverrideUrlLoading;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press so the web history is walked first; false
			// lets the page close as usual.
			var result = WebView.CanGoBack;

			if (result)
			{
				WebView.GoBack();
			}

			return result;
		}

		private void OnNavigating(object sender, CookieNavigationEventArgs e)
		{
			log.Debug("Navigating.");
		}

		private void OnNavigated(object sender, CookieNavigatedEventArgs e)
		{
			if (e.CookieHeader != null)
			{
				log.Debug("Cookies are in use");
			}

			// ViewModel is null after Dispose or when the binding context is another type.
			if (ViewModel != null)
			{
				ViewModel.CookieHeader = e.CookieHeader;
			}
		}

		private DataStoreViewModel ViewModel => BindingContext as DataStoreViewModel;

		public void Dispose()
		{
			BindingContext = null;
		}
	}
}
