/*
 * Xamarin.Forms page that displays a ContactViewModel; the constructor builds the XAML layout and
 * binds it to the model, and Dispose detaches that model again.
 */
namespace Synovia.MaintenanceTool.Views
{
    using System;

    using Synovia.MaintenanceTool.ViewModels;

    using Xamarin.Forms;

    public partial class ContactPage : ContentPage, IDisposable
    {
        public ContactPage(ContactViewModel viewModel)
        {
            this.InitializeComponent();
            this.BindingContext = viewModel;
        }

        private ContactViewModel ViewModel
        {
            get
            {
                // Yields null after Dispose or if the context was replaced by another type.
                return this.BindingContext as ContactViewModel;
            }
        }

        /// <summary>
        /// Fix for memory leak.
        /// </summary>
        public void Dispose()
        {
            // After this, ViewModel returns null.
            this.BindingContext = null;
        }
    }
}
