/*
 * Wraps one stored order as a bindable item. It builds a feature view model for each order feature
 * whose feature is found in feature storage, and it keeps an IsInstallable flag that reacts to
 * changes in those features. Selected opens a features page on a freshly built copy of this view
 * model. Install shows the installation page modally, installs the installable features and
 * records the returned feature IDs against the order in order storage. Dispose releases the
 * feature view models and then every subscription and command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using Synovia.Core;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using ReactiveUI;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class OrderViewModel : ReactiveObject, IOrderViewModel, IFeaturesInstallationViewModel, IDisposable
    {
        private readonly IDisposable disposable;
        /// <summary>
        /// Holds the feature view models; both IsInstallable tracking and Features read from this
        /// list, so its items are what the order shows.
        /// </summary>
        private readonly SourceList<IFeatureViewModel> features = new SourceList<IFeatureViewModel>();
        private readonly ReactiveCommand<Unit, Unit> selected;
        private readonly ObservableAsPropertyHelper<bool> isInstallable;
        private readonly ObservableAsPropertyHelper<bool> isInstalling;
        private readonly ReactiveCommand<Unit, Unit> install;

        public IOrder Order { get; }
        public IFeatureStorage FeatureStorage { get; }
        public IOrderStorage OrderStorage { get; }
        public ITranslationProvider TranslationProvider { get; }
        public INavigation Navigation { get; }
        public IViewModelFactory VmFactory { get; }
        public IFeaturesListViewModel FeaturesListViewModel { get; }
        public IFeatureInstaller Installer { get; }

        public OrderViewModel(IOrder order,
            IFeatureStorage featureStorage,
            IOrderStorage orderStorage,
            ITranslationProvider translationProvider,
            INavigation navigation,
            IPageFactory pageFactory,
            IViewModelFactory vmFactory,
            IFeaturesListViewModel featuresListViewModel,
            IFeatureInstaller installer
        )
        {
            Order = order;
            FeatureStorage = featureStorage;
            OrderStorage = orderStorage;
            TranslationProvider = translationProvider;
            Navigation = navigation;
            VmFactory = vmFactory;
            FeaturesListViewModel = featuresListViewModel;
            Installer = installer;

            // Order features whose ID matches no stored feature give null and are filtered out, so
            // Features can hold fewer entries than Order.Features.
            features.AddRange(Order.Features
                .Select(CreateFeatureViewModel)
                .Where(x => x != null));

            // Any single feature's IsInstallable change recomputes the flag over all items;
            // StartWith supplies the value as it stands at construction, before any change
            // arrives.
            isInstallable = features.Connect()
                .WhenValueChanged(x => x.IsInstallable, true)
                .Select(_ => AnyFeatureInstallable)
                .StartWith(AnyFeatureInstallable)
                .ToProperty(this, x => x.IsInstallable);

            selected = ReactiveCommand.Create(() =>
            {
                // The page gets a new instance built from the same order and services, so it has
                // its own feature view models rather than sharing this list item's.
                var copy = new OrderViewModel(
                    Order,
                    featureStorage,
                    orderStorage,
                    translationProvider,
                    navigation,
                    pageFactory,
                    vmFactory,
                    featuresListViewModel,
                    installer);
                // Navigation is queued on the main thread and its task is discarded with Forget,
                // so the command completes without waiting for the page.
                MainThreadRunner.BeginInvokeOnMainThread(
                    () => navigation.PushAsyncSingle(pageFactory.CreatePage<Views.OrderFeaturesPage, OrderViewModel>(copy)).Forget());
            });

            install = ReactiveCommand.CreateFromTask(async () =>
            {
                // The modal page is queued and not awaited, so installation starts at once; the
                // page receives this instance as its installation view model.
                MainThreadRunner.BeginInvokeOnMainThread(() =>
                    navigation.PushModalAsyncSingle(pageFactory.CreatePage<Views.FeaturesInstallationPage, IFeaturesInstallationViewModel>(this)).Forget());

                // Each feature view model is passed as its own progress listener; the as cast
                // gives null for one that does not implement the listener interface.
                // ConfigureAwait(false) lets the rest run off the UI thread.
                var result = await Installer.InstallFeaturesAsync(Features
                    .Where(f => f.IsInstallable)
                    .Select(x => new Tuple<IFeature, IFeatureInstallationProgressListener>(x.Feature, x as IFeatureInstallationProgressListener)))
                        .ConfigureAwait(false);

                // Order storage is touched only when the installer returned at least one result;
                // an empty result leaves the order unchanged.
                if (result.Any())
                {
                    await OrderStorage
                        .OrderFeaturesInstalled(Order, result.Select(x => x.FeatureId))
                        .ConfigureAwait(false);
                }
            });

            // IsInstalling is true for as long as the install task runs, including the order
            // storage update.
            isInstalling = install.IsExecuting
                .ToProperty(this, x => x.IsInstalling);

            disposable = new CompositeDisposable(selected, install, features, isInstallable, isInstalling);
        }

        /// <summary>
        /// Reads the current items each time, so it always reflects the latest feature states.
        /// </summary>
        private bool AnyFeatureInstallable => features.Items.Any(x => x.IsInstallable);

        private IFeatureViewModel CreateFeatureViewModel(IOrderFeature orderFeature)
        {
            IFeatureViewModel viewModel = null;
            // Features are matched on their install license's feature ID; with duplicates the
            // first stored match wins, and no match yields null.
            IFeature feature = FeatureStorage.Features.FirstOrDefault(f => f.InstallLicense.FeatureId == orderFeature.FeatureId);
            if (feature != null)
            {
                viewModel = VmFactory.CreateFeatureViewModel(FeaturesListViewModel, feature, orderFeature.LicenseCount);
            }

            return viewModel;
        }

        #region Properties

        public DateTime Timestamp => Order.Timestamp;
        public IEnumerable<IFeatureViewModel> Features => features.Items;
        /// <summary>
        /// Recomputed on every read, not cached.
        /// </summary>
        public IEnumerable<IFeatureViewModel> InstallableFeatures => Features.Where(x => x.IsInstallable);
        public ICommand Selected => selected;

        public bool IsInstallable => isInstallable.Value;
        public bool IsInstalling => isInstalling.Value;
        public ICommand Install => install;
        #endregion

        public void Dispose()
        {
            // Feature view models are disposed before the list that holds them, while Features can
            // still enumerate it.
            foreach (IFeatureViewModel feature in Features)
            {
                feature.Dispose();
            }

            disposable.Dispose();
        }
    }
}
