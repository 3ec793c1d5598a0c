/*
 * Presents a feature that can be installed from storage, and decides from the connection state and
 * the list of installed features whether it may be selected for installation. The constructor
 * combines a connectivity event stream with the installed-features list into the IsInstallable
 * property. That property is recomputed whenever either source changes and is published on the
 * main thread. IsSelected accepts true only while the feature is installable, and changes to
 * selection and installability are raised again as plain events. During installation, progress
 * arrives through Report, which updates State and its translated StateDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Common.Logging;
using DynamicData;
using DynamicData.Binding;
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using ReactiveUI;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class FeatureViewModel : ReactiveObject, IFeatureViewModel, IDisposable, IFeatureInstallationProgressListener
    {
        /// <summary>
        /// Holds the IsInstallable helper and its change subscription, so Dispose detaches both
        /// from the connectivity event and the installed-features list.
        /// </summary>
        private readonly IDisposable disposable;
        private readonly ObservableAsPropertyHelper<bool> isInstallable;
        private bool isSelected;
        private FeatureInstallationState state;

        public FeatureViewModel(IFeature feature, ITranslationProvider translationProvider,
            INavigation navigation, ITaskFactory taskFactory, IDialogService dialogService,
            IConnectivity connectivity, IFeatureInstaller installer, IPageFactory pageFactory, IFeaturesListViewModel featuresListViewModel, IOrderStorage orderStorage,
            int licenseCount = 0)
        {
            Feature = feature;
            TranslationProvider = translationProvider;
            Navigation = navigation;
            TaskFactory = taskFactory;
            DialogService = dialogService;
            Connectivity = connectivity;
            Installer = installer;
            PageFactory = pageFactory;
            FeaturesListViewModel = featuresListViewModel;
            OrderStorage = orderStorage;

            // StartWith supplies the current connection state, because CombineLatest produces
            // nothing until each source has emitted once.
            var connectivityState = Observable
                .FromEventPattern<ConnectionStateChangedEventArgs>(ev => Connectivity.ConnectionStateChanged += ev,
                    ev => Connectivity.ConnectionStateChanged -= ev)
                .Select(x => x.EventArgs.ConnectionState)
                .StartWith(Connectivity.ConnectionState);

            // As updating installed features after a new license installation
            // takes a very short period of time, watch for also list content changes.
            var installedFeatures = featuresListViewModel.InstalledFeatures
                .Connect()
                .QueryWhenChanged()
                .StartWith(featuresListViewModel.InstalledFeatures.Items);

            // Recomputed on every connection or list change; ObserveOn moves the result to the
            // main thread so IsInstallable change notifications reach bindings there.
            isInstallable = Observable
                .CombineLatest(connectivityState, installedFeatures, GetInstallableState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, x => x.IsInstallable);
            // WhenAnyValue emits the current value when subscribed as well as each later change,
            // and every emission raises IsInstallableChanged.
            var installableChangedSubscription = this.WhenAnyValue(x => x.IsInstallable)
                .Subscribe(x => { IsInstallableChanged?.Invoke(this, EventArgs.Empty); });

            // Zero means no count was passed, so the feature's own count is used: 0 with a feature
            // count of 3 gives 3, while 5 gives 5.
            LicenseCount = licenseCount == 0 ? feature.LicenseCount : licenseCount;

            disposable = new CompositeDisposable(isInstallable, installableChangedSubscription);
        }

        /// <summary>
        /// Gathers the ids of every curve, time curve, function and time function across all
        /// installed features. It returns true when connected and either some id of this feature is
        /// absent or the feature is time based. Example: a feature with curves A and B, while only
        /// A is installed, is installable when connected; with both installed and not time based,
        /// it is not.
        /// </summary>
        private bool GetInstallableState(ConnectionState connectionState, IEnumerable<IInstalledFeature> installedFeatures)
        {
            // Reuses the sequence when it is already a list, so the four id queries below do not
            // enumerate the source again.
            var list = installedFeatures as IList<IInstalledFeature> ?? installedFeatures.ToList();
            var installedCurveIds = list.SelectMany(x => x.Curves, (feature, curve) => curve.Id);
            var installedTimeCurveIds = list.SelectMany(x => x.TimeCurves, (feature, curve) => curve.Id);
            var installedFunctionIds = list.SelectMany(x => x.Functions, (feature, function) => function.Id);
            var installedTimeFunctionIds = list.SelectMany(x => x.TimeFunctions, (feature, function) => function.Id);

            var anyFeatureMissing =
                Feature.Curves.Select(x => x.Id).Any(x => !installedCurveIds.Contains(x)) ||
                Feature.TimeCurves.Select(x => x.Id).Any(x => !installedTimeCurveIds.Contains(x)) ||
                Feature.Functions.Select(x => x.Id).Any(x => !installedFunctionIds.Contains(x)) ||
                Feature.TimeFunctions.Select(x => x.Id).Any(x => !installedTimeFunctionIds.Contains(x));

            // A time-based feature stays installable even when all its items are already
            // installed.
            var installableFeature = (anyFeatureMissing || Feature.TimeBased);

            return installableFeature && connectionState == ConnectionState.Connected;
        }

        private ITranslationProvider TranslationProvider { get; }

        public INavigation Navigation { get; }

        public ITaskFactory TaskFactory { get; }

        public IDialogService DialogService { get; }

        public IConnectivity Connectivity { get; }

        public IFeatureInstaller Installer { get; }

        public IPageFactory PageFactory { get; }

        public IFeaturesListViewModel FeaturesListViewModel { get; }

        public IOrderStorage OrderStorage { get; }

        public IFeature Feature { get; }

        /// <summary>
        /// Toggling goes through the IsSelected setter, so a feature that is not installable cannot
        /// be switched on.
        /// </summary>
        public ICommand SelectedCommand =>
            new Command(() => { IsSelected = !IsSelected; });

        public ICommand InfoCommand =>
            new Command(DisplayInfoDialog);

        public bool IsInstalled => false;

        public string Name => Feature.InstallLicense.FeatureName;

        public string Description => Feature.InstallLicense.Description;

        public int LicenseCount { get; set; }

        public bool IsInstallable => isInstallable.Value;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Selecting is refused while not installable; clearing is always allowed.
                if (value && !IsInstallable)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref isSelected, value);
                // Raised on every accepted assignment, even when the value did not change.
                IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool InfoAvailable => true;

        private void DisplayInfoDialog()
        {
            // Started through the task factory so the command returns without waiting for the
            // dialog.
            TaskFactory.StartNew(() => { DialogService.DisplayFeatureInfoDialog(this); });
        }

        public string StateDescription
        {
            get
            {
                switch (State)
                {
                    case FeatureInstallationState.Idle:
                        return TranslationProvider.Translate("Waiting");
                    case FeatureInstallationState.Uploading:
                        return TranslationProvider.Translate("UploadingLicense");
                    case FeatureInstallationState.Installing:
                        return TranslationProvider.Translate("InstallingLicense");
                    case FeatureInstallationState.Ready:
                        return TranslationProvider.Translate("LicenseInstallationReady");
                    case FeatureInstallationState.Failed:
                        return TranslationProvider.Translate("LicenseInstallationFailed");
                    default:
                        // Any state without a translation key here throws.
                        throw new ArgumentOutOfRangeException("State", State, null);
                }
            }
        }

        public FeatureInstallationState State
        {
            get { return state; }
            set
            {
                if (value == state)
                {
                    return;
                }
                state = value;
                this.RaisePropertyChanged();
                // StateDescription is derived from State, so bindings to it must be notified too.
                this.RaisePropertyChanged("StateDescription");
            }
        }

        /// <summary>
        /// Progress callback from the installer; only the new state is applied, which in turn
        /// refreshes StateDescription.
        /// </summary>
        public void Report(FeatureInstallationState newState, string errorMessage = null)
        {
            State = newState;
        }


        /// <summary>
        /// Names are projected from the feature lazily on each enumeration.
        /// </summary>
        public IEnumerable<string> TimeCurves => Feature.TimeCurves.Select(x => x.Name);

        public IEnumerable<string> Curves => Feature.Curves.Select(x => x.Name);

        public IEnumerable<string> Functions => Feature.Functions.Select(x => x.Name);

        public IEnumerable<string> TimeFunctions => Feature.TimeFunctions.Select(x => x.Name);

        public void Unselect()
        {
            // Uses the setter so IsSelectedChanged is raised.
            IsSelected = false;
        }

        public event EventHandler<EventArgs> IsSelectedChanged;
        public event EventHandler<EventArgs> IsInstallableChanged;

        public void Dispose()
        {
            disposable.Dispose();
        }
    }
}
