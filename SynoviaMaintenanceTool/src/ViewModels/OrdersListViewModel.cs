/*
 * Keeps a grouped, newest-first list of order view models in step with order storage. Changes to
 * orders, to installed features, to feature storage and to connectivity each start a background
 * rebuild. A rebuild first clears and disposes the old groups on the main thread, then builds a
 * view model for every stored order, then on the main thread splits them into an installable group
 * and an other group and sets OrdersCount. A semaphore and a monitor serialize rebuilds, and they
 * let at most one more rebuild wait behind the running one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using DynamicData.Binding;
using Synovia.Core;
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using ReactiveUI;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class OrdersListViewModel : ReactiveObject, IOrdersListViewModel, IDisposable
    {
        private readonly IDisposable disposable;
        /// <summary>
        /// Taken at the start of a rebuild and released only at the end of its last main-thread
        /// step, so UI work from two rebuilds never interleaves.
        /// </summary>
        private readonly SemaphoreSlim updateLock = new SemaphoreSlim(1);
        /// <summary>
        /// Held only by the thread that is waiting for updateLock; a trigger that finds it taken is
        /// dropped, since the waiting rebuild will read the latest storage anyway.
        /// </summary>
        private readonly object waitLock = new object();

        public IOrderStorage OrderStorage { get; set; }
        public IFeatureStorage FeatureStorage { get; set; }
        public ITaskFactory TaskFactory { get; set; }
        public IConnectivity Connectivity { get; set; }
        public ITranslationProvider TranslationProvider { get; set; }
        public INavigation Navigation { get; set; }
        public IPageFactory PageFactory { get; set; }
        public IViewModelFactory VmFactory { get; set; }
        public IFeaturesListViewModel FeaturesListViewModel { get; set; }
        public IFeatureInstaller Installer { get; set; }

        /// <summary>
        /// Holds at most two groups, installable orders first and the rest second; either group is
        /// left out when it would be empty.
        /// </summary>
        public ObservableCollectionExtended<ExtendedGroup<IOrderViewModel>> Orders { get; }
        public int OrdersCount { get; private set; }

        public OrdersListViewModel(
            IOrderStorage orderStorage, 
            IFeatureStorage featureStorage,
            ITranslationProvider translationProvider,
            INavigation navigation,
            IPageFactory pageFactory,
            IViewModelFactory vmFactory,
            IFeaturesListViewModel featuresListViewModel,
            IFeatureInstaller installer,
            ITaskFactory taskFactory,
            IConnectivity connectivity)
        {
            OrderStorage = orderStorage;
            FeatureStorage = featureStorage;
            TaskFactory = taskFactory;
            Connectivity = connectivity;
            TranslationProvider = translationProvider;
            Navigation = navigation;
            PageFactory = pageFactory;
            VmFactory = vmFactory;
            FeaturesListViewModel = featuresListViewModel;
            Installer = installer;
            Orders = new ObservableCollectionExtended<ExtendedGroup<IOrderViewModel>>();

            connectivity.ConnectionStateChanged += ConnectivityOnConnectionStateChanged;
            // A new order is stored before its features are moved into the storage, so the list is
            // rebuilt again once they are there.
            featureStorage.Updated += FeatureStorageOnUpdated;
            
            var ordersConnection = orderStorage.Orders.Connect()
                .Subscribe(_ => StartUpdateTask());

            var installationConnection = featuresListViewModel.InstalledFeatures.Connect()
                .Subscribe(_ => StartUpdateTask());

            // Builds the initial list without waiting for any storage or connectivity event.
            StartUpdateTask();

            disposable = new CompositeDisposable(
                ordersConnection,
                installationConnection);
        }

        private void ConnectivityOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
        {
            // Only these two states trigger a rebuild, because OrdersCount depends on whether the
            // device is connected; other states are ignored.
            if (args.ConnectionState == ConnectionState.Connected ||
                args.ConnectionState == ConnectionState.NotConnected)
            {
                StartUpdateTask();
            }
        }

        private void FeatureStorageOnUpdated(object sender, EventArgs args)
        {
            StartUpdateTask();
        }

        private void StartUpdateTask()
        {
            // The returned task is not observed, so callers never wait for the rebuild.
            TaskFactory.StartNew(UpdateTask);
        }

        private void UpdateTask()
        {
            // Example: rebuild A holds updateLock and B waits inside this block holding waitLock;
            // a third trigger C fails TryEnter and returns, and B later rebuilds from the newest
            // data.
            if (Monitor.TryEnter(waitLock))
            {
                updateLock.Wait();
                Monitor.Exit(waitLock);
            }
            else
            {
                return;
            }

            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                // The old groups are copied before Clear so they can still be disposed after the
                // bound collection no longer holds them.
                List<ExtendedGroup<IOrderViewModel>> serOrderViewModel = Orders.ToList();

                OrdersCount = 0;
                Orders.Clear();

                DisposeOrderGroups(serOrderViewModel);
            });

            // View models are built off the main thread from a snapshot of the stored orders,
            // newest timestamp first; the ordering carries into both groups.
            List<IOrderViewModel> viewModels = OrderStorage.Orders.Items
                .Select(CreateOrderViewModel)
                .OrderByDescending(x => x.Timestamp)
                .ToList();

            MainThreadRunner.BeginInvokeOnMainThread(() =>
            {
                var installableOrderViewModels = viewModels.Where(x => x.IsInstallable).ToList();
                var otherOrderViewModels = viewModels.Where(x => !x.IsInstallable).ToList();
                
                // Example: 5 orders with 2 installable gives 2 when connected and 5 in any other
                // state.
                OrdersCount = Connectivity.ConnectionState == ConnectionState.Connected
                    ? installableOrderViewModels.Count
                    : viewModels.Count;

                if (installableOrderViewModels.Any())
                {
                    // Both groups get empty strings for the two text arguments.
                    var group = new ExtendedGroup<IOrderViewModel>(string.Empty, string.Empty, TranslationProvider, installableOrderViewModels);
                    Orders.Add(group);
                }

                if (otherOrderViewModels.Any())
                {
                    var group = new ExtendedGroup<IOrderViewModel>(string.Empty, string.Empty, TranslationProvider, otherOrderViewModels);
                    Orders.Add(group);
                }

                updateLock.Release();
            });
        }

        private IOrderViewModel CreateOrderViewModel(IOrder order)
        {
            return new OrderViewModel(
                order,
                FeatureStorage,
                OrderStorage,
                TranslationProvider,
                Navigation,
                PageFactory,
                VmFactory,
                FeaturesListViewModel,
                Installer);
        }

        private void DisposeOrderGroups(IEnumerable<ExtendedGroup<IOrderViewModel>> orderGroups)
        {
            // Each order view model is disposed, then the group is emptied and disposed itself.
            foreach (ExtendedGroup<IOrderViewModel> orderGroup in orderGroups)
            {
                foreach (IOrderViewModel order in orderGroup)
                {
                    order.Dispose();
                }

                orderGroup.Clear();
                orderGroup.Dispose();
            }
        }

        public void Dispose()
        {
            // Releases the storage subscriptions and then detaches both event handlers, so no
            // further rebuilds are started.
            disposable.Dispose();
            Connectivity.ConnectionStateChanged -= ConnectivityOnConnectionStateChanged;
            FeatureStorage.Updated -= FeatureStorageOnUpdated;
        }
    }
}
