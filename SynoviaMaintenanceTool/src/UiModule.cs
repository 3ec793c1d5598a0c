/*
 * Registers the UI layer with Autofac: view models, the page and view model factories, connection
 * dialogs, a date-time converter and the firmware update service. Lifetime is the point of each
 * line: SingleInstance shares one object for the app's life, the others give a new object on each
 * resolve.
 */
using Autofac;
using Synovia.MaintenanceTool.Converters;
using Synovia.MaintenanceTool.Dialogs;
using Synovia.MaintenanceTool.ViewModels;

namespace Synovia.MaintenanceTool
{
    /// <summary>
    /// The view models, factories and app services that App and the pages resolve. The list view
    /// models keep shared state and are single instances; a page's own view model is made anew.
    /// </summary>
    public class UiModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LoginViewModel>().As<ILoginViewModel>().SingleInstance();
            // Registered as its own type, so consumers resolve DataStoreViewModel itself rather
            // than an interface; the same holds for ConnectionListViewModel.
            builder.RegisterType<DataStoreViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<DeviceListViewModel>().As<IDeviceListViewModel>().SingleInstance();
            builder.RegisterType<FirmwareUpdatesListViewModel>().As<IFirmwareUpdatesListViewModel>().SingleInstance();
            builder.RegisterType<FeaturesListViewModel>().As<IFeaturesListViewModel>().SingleInstance();
            builder.RegisterType<OrdersListViewModel>().As<IOrdersListViewModel>().SingleInstance();
            builder.RegisterType<BackupsViewModel>().As<IBackupsViewModel>().SingleInstance();
            builder.RegisterType<ErrorLogViewModel>().As<IErrorLogViewModel>().SingleInstance();
            builder.RegisterType<ConnectionListViewModel>().AsSelf().SingleInstance();
            // From here the view models have no SingleInstance, so each page gets a fresh one with
            // no state left from a previous visit.
            builder.RegisterType<FirmwareUpdateViewModel>().AsSelf();
            builder.RegisterType<DownloadingOrderViewModel>().As<IDownloadingOrderViewModel>();
            builder.RegisterType<MainPageViewModel>().AsSelf();
            builder.RegisterType<MasterPageViewModel>().AsSelf();
            builder.RegisterType<SettingsViewModel>().AsSelf();
            builder.RegisterType<LanguageListViewModel>().AsSelf();
            builder.RegisterType<ToolsViewModel>().AsSelf();
            builder.RegisterType<ContactViewModel>().AsSelf();
            builder.RegisterType<PageFactory>().As<IPageFactory>().SingleInstance();
            builder.RegisterType<ViewModelFactory>().As<IViewModelFactory>().SingleInstance();
            builder.RegisterType<ConnectionDialogs>().As<IConnectionDialogs>().SingleInstance();
            builder.RegisterType<DateTimeConverter>().As<IDateTimeConverter>().SingleInstance();
            // Must stay single: the updater set through SetFirmwareUpdater lives in this one
            // object, and a new instance would have none.
            builder.RegisterType<FirmwareUpdateService>().As<IFirmwareUpdateService>().SingleInstance();
        }
    }
}
