/*
 * Drives the licences screen: stored features become selectable feature view models, installed
 * features are read from the installer, and both are shown as groups in LicensesGrouped. Storage
 * updates rebuild the screen directly; finished installations and connection changes first reread
 * the installed features, then rebuild. InstallCommand installs the selected features while a
 * modal installation page, bound to this same view model, follows the progress. Rebuild discards
 * and recreates every feature view model, so selections do not survive it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Logging;
using DynamicData;
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Synovia.MaintenanceTool.Controls;
using Synovia.MaintenanceTool.Views;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// The licences screen: the welding system header, the stored feature licences that can be
    /// selected and installed, and the features installed on the connected machine. Rebuilt when
    /// the storage, an installation or the connection changes.
    /// </summary>
    public class FeaturesListViewModel : BaseViewModel, IFeaturesListViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<FeaturesListViewModel>();

        private readonly IFeatureStorage featureStorage;
        private readonly IFeatureInstaller installer;
        private readonly IViewModelFactory viewModelFactory;
        private readonly IConnectivity connectivity;
        private readonly ITranslationProvider translationProvider;
        private readonly IDialogService dialogService;
        private readonly ITaskFactory taskFactory;
        private readonly IPageFactory pageFactory;
        private readonly IOrderStorage orderStorage;
        /// <summary>
        /// Kept as a SourceList so InstalledFeatures can be exposed as an observable list.
        /// RefreshInstalledFeaturesAsync replaces its contents wholesale.
        /// </summary>
        private readonly SourceList<IInstalledFeature> installedFeatures = new SourceList<IInstalledFeature>();
        private List<IFeatureViewModel> features = new List<IFeatureViewModel>();
        private bool isInstalling;

        public FeaturesListViewModel(IFeatureStorage featureStorage, IFeatureInstaller installer, IViewModelFactory viewModelFactory,
            IConnectivity connectivity, ITranslationProvider translationProvider, IDialogService dialogService, ITaskFactory taskFactory,
            INavigation navigation, IPageFactory pageFactory, IOrderStorage orderStorage)
        {
            this.featureStorage = featureStorage;
            this.installer = installer;
            this.viewModelFactory = viewModelFactory;
            this.connectivity = connectivity;
            this.translationProvider = translationProvider;
            this.dialogService = dialogService;
            this.taskFactory = taskFactory;
            this.pageFactory = pageFactory;
            this.orderStorage = orderStorage;
            Navigation = navigation;
            InstallCommand = new Command(() => InstallAsync().Forget());
            CancelCommand = new Command(UnselectAll);
            featureStorage.Updated += (sender, args) => MainThreadRunner.BeginInvokeOnMainThread(Rebuild);
            installer.FeatureInstallationComplete += (sender, args) => RefreshInstalledFeaturesAsync().Forget();
            connectivity.ConnectionStateChanged += (sender, args) => RefreshInstalledFeaturesAsync().Forget();
            Rebuild();
        }

        public ObservableCollection<Group<string, ILicenseViewModel>> LicensesGrouped { get; } =
            new ObservableCollection<Group<string, ILicenseViewModel>>();

        public IObservableList<IInstalledFeature> InstalledFeatures => installedFeatures;

        /// <summary>
        /// Counts licences, not features. Example: two installable features with 3 and 1 licences
        /// give 4.
        /// </summary>
        public int InstallableLicenseCount => features.Where(f => f.IsInstallable).Sum(f => f.LicenseCount);

        public string SerialNumber => connectivity.SerialNumber;

        public bool WeldingSystemConnected => connectivity.ConnectionState == ConnectionState.Connected;

        /// <summary>
        /// Depends on both the installing flag and the selections. So IsInstalling's setter and
        /// each feature's IsSelectedChanged handler raise a notice for it.
        /// </summary>
        public bool CanInstall => !IsInstalling && features.Any(f => f.IsSelected);

        public IEnumerable<IFeatureViewModel> InstallableFeatures { get; private set; } = new List<IFeatureViewModel>();

        public bool IsInstalling
        {
            get => isInstalling;
            private set
            {
                isInstalling = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanInstall));
            }
        }

        public INavigation Navigation { get; }

        public ICommand CancelCommand { get; }

        public ICommand InstallCommand { get; }

        public void UnselectAll()
        {
            foreach (var feature in features)
            {
                feature.Unselect();
            }
        }

        /// <summary>
        /// Installs the selected licences with the installation page open, then records them as
        /// installed outside an order.
        /// </summary>
        private async Task InstallAsync()
        {
            var selected = features.Where(f => f.IsSelected).ToList();
            // The installation page reads InstallableFeatures from this view model, so it is set
            // before the page is pushed.
            InstallableFeatures = selected;
            IsInstalling = true;
            MainThreadRunner.BeginInvokeOnMainThread(() => Navigation.PushModalAsyncSingle(
                pageFactory.CreatePage<FeaturesInstallationPage, IFeaturesInstallationViewModel>(this)).Forget());
            try
            {
                // Each selected view model is passed as its own progress listener through an
                // as-cast. The cast yields null for a view model that does not implement the
                // listener interface.
                var installed = await installer.InstallFeaturesAsync(selected.Select(f =>
                    Tuple.Create(f.Feature, f as IFeatureInstallationProgressListener))).ConfigureAwait(false);
                // Only the features the installer returns are recorded with the order storage, one
                // after another, each awaited before the next.
                foreach (var feature in installed)
                {
                    await orderStorage.SingleFeatureInstalled(feature).ConfigureAwait(false);
                }
            }
            finally
            {
                // Placed in finally so the installing flag is cleared, and CanInstall
                // re-announced, even when installing or recording throws.
                MainThreadRunner.BeginInvokeOnMainThread(() => IsInstalling = false);
            }
        }

        private async Task RefreshInstalledFeaturesAsync()
        {
            // Starts empty, so a FeatureInstallationException leaves the installed list cleared
            // rather than stale. Other exceptions propagate out of this method.
            IEnumerable<IInstalledFeature> installed = new IInstalledFeature[0];
            try
            {
                installed = await installer.GetInstalledFeaturesAsync().ConfigureAwait(false);
            }
            catch (FeatureInstallationException exception)
            {
                Log.Warn($"Failed to read the installed features: {exception.Message}");
            }
            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                // Clear and AddRange inside one Edit are published as a single change set, so
                // observers never see the list empty in between.
                installedFeatures.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(installed);
                });
                // Rebuild runs in the same posted call after the list update, so the installed
                // group is built from the new contents.
                Rebuild();
            });
        }

        private void Rebuild()
        {
            // Old feature view models and any disposable groups are disposed before they are
            // replaced below.
            foreach (var feature in features)
            {
                feature.Dispose();
            }
            foreach (var group in LicensesGrouped.OfType<IDisposable>())
            {
                group.Dispose();
            }
            features = featureStorage.Features.Select(f => viewModelFactory.CreateFeatureViewModel(this, f, 0)).ToList();
            foreach (var feature in features)
            {
                // Handlers go onto the freshly created view models only, so they do not pile up
                // across rebuilds.
                feature.IsSelectedChanged += (sender, args) => OnPropertyChanged(nameof(CanInstall));
                feature.IsInstallableChanged += (sender, args) => OnPropertyChanged(nameof(InstallableLicenseCount));
            }
            LicensesGrouped.Clear();
            // A Separator group always comes first, even when there are neither licences nor
            // installed features.
            LicensesGrouped.Add(new Group<string, ILicenseViewModel>("Separator"));
            if (features.Any())
            {
                LicensesGrouped.Add(new ExtendedGroup<ILicenseViewModel>("InstallableFiles", SynoviaSymbol.InstallSymbol, translationProvider, features));
            }
            if (installedFeatures.Count > 0)
            {
                LicensesGrouped.Add(new ExtendedGroup<ILicenseViewModel>("WiseMatchFeatures", SynoviaSymbol.ReadySymbol, translationProvider,
                    installedFeatures.Items.Select(CreateInstalledViewModel)));
            }
            // Every derived property is announced, since the feature list, the installed features
            // and the connection may all have changed.
            OnPropertyChanged(nameof(InstallableLicenseCount));
            OnPropertyChanged(nameof(CanInstall));
            OnPropertyChanged(nameof(SerialNumber));
            OnPropertyChanged(nameof(WeldingSystemConnected));
        }

        /// <summary>
        /// An installed feature with programs or functions can show them; one without is listed by
        /// name only.
        /// </summary>
        private ILicenseViewModel CreateInstalledViewModel(IInstalledFeature feature)
        {
            // Any one non-empty collection of the four is enough. Example: a feature with only
            // time curves still gets InstalledFeatureViewModel.
            return feature.Curves.Any() || feature.TimeCurves.Any() || feature.Functions.Any() || feature.TimeFunctions.Any()
                ? new InstalledFeatureViewModel(feature, dialogService, taskFactory, 1)
                : new InstalledLicenseViewModel(feature.FeatureName);
        }
    }
}
