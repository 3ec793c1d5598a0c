/*
 * Shows the view model's Orders in the OrdersList control. The constructor stores the view model
 * in a two-way bindable property, then binds Orders one way to the list's ItemsSource; Dispose
 * ends that binding.
 */
using System;
using DynamicData.Binding;
using ReactiveUI;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Synovia.MaintenanceTool.ViewModels;
using System.Reactive.Concurrency;

namespace Synovia.MaintenanceTool.Views
{
    public partial class OrdersListPage : ContentPage, IViewFor<IOrdersListViewModel>, IDisposable
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(IOrdersListViewModel), typeof(OrdersListPage), null, BindingMode.TwoWay);

        /// <summary>
        /// Subscription returned by OneWayBind, held so Dispose can end it.
        /// </summary>
        readonly IDisposable disposable;

        public OrdersListPage(IOrdersListViewModel viewModel)
        {
            InitializeComponent();

            // Set before binding so OneWayBind starts from this model.
            ViewModel = viewModel;

            disposable = this.OneWayBind(ViewModel, vm => vm.Orders, v => v.OrdersList.ItemsSource);
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of another type throws InvalidCastException.
            set { ViewModel = (IOrdersListViewModel)value; }
        }

        public IOrdersListViewModel ViewModel
        {
            get { return (IOrdersListViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public void Dispose()
        {
            disposable.Dispose();
        }
    }
}
