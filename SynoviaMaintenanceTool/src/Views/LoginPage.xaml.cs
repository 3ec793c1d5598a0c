using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using ReactiveUI;
using Synovia.MaintenanceTool.Views;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool.Views
{
    public partial class LoginPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Reads the view model back from BindingContext with an "as" cast, so it yields null when
        /// the context is unset or not an ILoginViewModel.
        /// </summary>
        ILoginViewModel ViewModel
        {
            get
            {   
                return BindingContext as ILoginViewModel;
            }
        }
            
        public LoginPage(ILoginViewModel viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in the XAML resolve against
            // the injected view model.
            BindingContext = viewModel;
        }

        public void Dispose ()
        {
        }
    }
}
