/*
 * Shows a view model's installable features and lets the user leave through the back button or the
 * hardware back key, but not while installing. The constructor sets up two bindings and a click
 * handler, and Dispose releases all three. Leaving pops this modal page and, for an
 * OrderViewModel, the page beneath too.
 */
using System;
using System.Reactive.Disposables;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using Synovia.Core;
using Synovia.MaintenanceTool.Controls;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FeaturesInstallationPage : ContentPage, IViewFor<IFeaturesInstallationViewModel>, IActivatableView, IDisposable
  {
    private readonly INavigation navigation;

    public FeaturesInstallationPage(IFeaturesInstallationViewModel viewModel)
    {
      // Kept from the view model, so leaving uses its navigation rather than the page's.
      this.navigation = viewModel.Navigation;
      InitializeComponent();

      ViewModel = viewModel;

      disposable = new CompositeDisposable(
          this.OneWayBind(ViewModel, vm => vm.InstallableFeatures, v => v.FeaturesList.ItemsSource),
          this.OneWayBind(ViewModel, vm => vm.IsInstalling, v => v.BackButton.IsVisible, x => !x)
      );

      BackButton.Clicked += BackButtonOnClicked;
    }

    private void BackButtonOnClicked(object sender, EventArgs eventArgs)
    {
      ReturnToOrderList();
    }

    protected override bool OnBackButtonPressed()
    {
      if(!ViewModel.IsInstalling)
        ReturnToOrderList();

      // Returning true always consumes the key, so the platform never pops the page itself, even
      // while installing.
      return true;
    }


    private void ReturnToOrderList()
    {
      // Runs on the main thread, and the modal pop finishes before the second pop.
      MainThreadRunner.BeginInvokeOnMainThread(async() =>
      {
        await navigation.PopAndDisposeModalAsync<FeaturesInstallationPage>();

        if(ViewModel is OrderViewModel)
          await navigation.PopAsync(); // Return back to order page
      });
    }

    object IViewFor.ViewModel
    {
      get { return ViewModel; }
      set { ViewModel = (IFeaturesInstallationViewModel)value; }
    }

    public IFeaturesInstallationViewModel ViewModel
    {
      get { return (IFeaturesInstallationViewModel)GetValue(ViewModelProperty); }
      set { SetValue(ViewModelProperty, value); }
    }

    public static readonly BindableProperty ViewModelProperty =
        BindableProperty.Create("ViewModel", typeof(IFeaturesInstallationViewModel), typeof(FeaturesInstallationPage), null, BindingMode.OneWay);

    private readonly IDisposable disposable;

    public void Dispose()
    {
      disposable.Dispose();

      BackButton.Clicked -= BackButtonOnClicked;
    }
  }
}
