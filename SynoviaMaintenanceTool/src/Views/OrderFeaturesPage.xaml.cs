/*
 * Shows an order's features in a Xamarin.Forms list, kept in sync with the view model through a
 * ReactiveUI one-way binding. Tapping a license row runs its info command, and Dispose releases
 * both the binding and the view model.
 */
using System;
using System.Reactive.Disposables;
using Synovia.MaintenanceTool.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Views
{
    public partial class OrderFeaturesPage : ContentPage, IViewFor<IOrderViewModel>, IDisposable
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(
                nameof(ViewModel),
                typeof(IOrderViewModel),
                typeof(OrderFeaturesPage),
                default(IOrderViewModel),
                BindingMode.OneWay);

        private readonly IDisposable disposable;

        public OrderFeaturesPage(IOrderViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = viewModel;

            FeaturesList.ItemSelected += OnItemSelected;
            // The subscription is kept so Dispose can stop list updates.
            disposable = this.OneWayBind(ViewModel, vm => vm.Features, v => v.FeaturesList.ItemsSource);
        }

        /// <summary>
        /// Non-license items are ignored. Clearing the selection lets the same row be tapped again,
        /// and the null-selection event this raises does nothing because of the as-cast.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            (args.SelectedItem as ILicenseViewModel)?.InfoCommand.Execute(null);
            ((ListView) sender).SelectedItem = null;
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Throws InvalidCastException for values that are not IOrderViewModel.
            set { ViewModel = (IOrderViewModel) value; }
        }

        public IOrderViewModel ViewModel
        {
            get { return (IOrderViewModel) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// The page also disposes the view model passed to its constructor, so that instance must
        /// not be reused afterwards.
        /// </summary>
        public void Dispose()
        {
            disposable.Dispose();
            ViewModel.Dispose();
        }
    }
}
