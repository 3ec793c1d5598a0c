/*
 * Shows an error list bound to an IErrorLogViewModel, passing row taps and pull-to-refresh to the
 * view model; Dispose detaches both handlers.
 */
using System;
using Xamarin.Forms;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool.Views
{
	public partial class ErrorLogPage : ContentPage, IDisposable
	{
		/// <summary>
		/// Reads BindingContext on each access, so this is null once Dispose has cleared it.
		/// </summary>
		private IErrorLogViewModel ViewModel 
		{ 
			get 
			{ 
				return BindingContext as IErrorLogViewModel; 
			} 
		}

		public ErrorLogPage (IErrorLogViewModel viewModel)
		{
			BindingContext = viewModel;

			InitializeComponent ();

			ErrorList.ItemSelected += OnItemSelected;
            ErrorList.Refreshing += OnRefreshing;

        
        }
        private async void OnRefreshing(object sender, EventArgs args)
        {
            await ViewModel.Refresh();
            // Runs only after the awaited refresh finishes, so the spinner stays visible until
            // then.
            ErrorList.EndRefresh();
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			ViewModel.OnErrorSelected(args.SelectedItem as ErrorViewModel);
			(sender as ListView).SelectedItem = null;
		}
		public void Dispose(){
			ErrorList.ItemSelected -= OnItemSelected;
            ErrorList.Refreshing -= OnRefreshing;
            BindingContext = null;
		}
    }
}
