/*
 * Shows an order download through a bound view model and turns button and hardware back presses
 * into modal navigation. The constructor binds the view model and hooks up both buttons. Each
 * handler pops this modal through the view model's navigation. Dispose unhooks the buttons and
 * releases the view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Common.Logging;
using Synovia.MaintenanceTool.DataStore;
using Synovia.MaintenanceTool.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Synovia.MaintenanceTool.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	[SuppressMessage("ReSharper", "CSharpWarnings::CS4014")]
	public partial class DownloadingOrderPage : ContentPage, IDisposable
	{
		/// <summary>
		/// Owned by the page: Dispose disposes it, so it should not be shared with another live
		/// page.
		/// </summary>
		private readonly IDownloadingOrderViewModel viewModel;
		private static readonly ILog Log = LogManager.GetLogger<DownloadingOrderPage>();

		public DownloadingOrderPage(IDownloadingOrderViewModel vm) {
			Log.Debug("DownloadingOrderPage created");

			InitializeComponent();
			BindingContext = vm;
			viewModel = vm;

			//see https://forums.xamarin.com/discussion/13769/how-to-handle-navigation-please
			BackToDataStoreButton.Clicked += BackToDataStoreButtonOnClicked;
			BackToMainPageButton.Clicked += BackToMainPageButtonOnClicked;
		}

		/// <summary>
		/// Removing DataStorePage first means the pop lands below it. An InvalidOperationException
		/// from the removal is swallowed so the pop still runs.
		/// </summary>
		private async void BackToMainPageButtonOnClicked(object sender, EventArgs eventArgs) {
			try {
				viewModel.Navigation.RemovePage<DataStorePage>();
			} catch (InvalidOperationException) {
				// ignored
			} 
			await viewModel.Navigation.PopAndDisposeModalAsync<DownloadingOrderPage>();
		}

		private async void BackToDataStoreButtonOnClicked (object sender, EventArgs eventArgs) {
			await viewModel.Navigation.PopAndDisposeModalAsync<DownloadingOrderPage>();
		}

		protected override bool OnBackButtonPressed () {
			//Disable backbutton while downloading
			if (viewModel.OrderState != OrderState.Downloading) {
				// Queued on the UI thread so the override can return at once; the pop still
				// happens on every state except Downloading.
				MainThreadRunner.BeginInvokeOnMainThread(async () => await viewModel.Navigation.PopAndDisposeModalAsync<DownloadingOrderPage>());
			}

			//Disables backbutton always on this page
			return true;
		}

		/// <summary>
		/// After this the page has no handlers, view model or binding context and should not be
		/// shown again.
		/// </summary>
		public void Dispose()
		{
			Log.Debug("DownloadingOrderPage disposed");
			BackToDataStoreButton.Clicked -= BackToDataStoreButtonOnClicked;
			BackToMainPageButton.Clicked -= BackToMainPageButtonOnClicked;
			viewModel.Dispose();
			BindingContext = null;
		}
	}
}
