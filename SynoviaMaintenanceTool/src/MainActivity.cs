/*
 * Android entry point that prepares Xamarin.Forms, sets the starting LogCat logging, registers the
 * platform-specific services in a dependency container builder and hands it to App before loading
 * it. Afterwards it forwards USB accessory attachments to the app's USB operations.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Autofac;
using Common.Logging;
using Synovia.Core;
using Synovia.Core.BackgroundDownloader;
using Synovia.Core.Contact;
using Synovia.Core.Logging;
using Synovia.Core.MobileDeviceInfo;
using Synovia.Core.Reporting;
using Synovia.Core.Storage;
using Synovia.Core.USB;
using Synovia.Core.WifiDirect;
using Synovia.MaintenanceTool.Dialogs;
using Synovia.MaintenanceTool.Services;
using Xamarin.Forms.Platform.Android;

namespace Synovia.MaintenanceTool
{
    /// <summary>
    /// The activity Android starts: it sets up Xamarin.Forms and logging, registers the phone's own
    /// services and loads the app. A USB accessory attached while it runs reaches the app here.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity, IContextProvider
    {
        private App app;

        public Context Context => this;

        public Activity Activity => this;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms must be initialised before App or any page is created.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Info level to LogCat without a file, matching LoggingManager's own starting state
            // until one of its methods replaces the adapter.
            LogManager.Adapter = new LogCatFactoryAdapter(LoggingManager.LogName, LogLevel.Info, false, true, false, null);

            var builder = new ContainerBuilder();
            // The activity itself serves as context and activity for services such as
            // PlatformService.
            builder.RegisterInstance(this).As<IContextProvider>();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<PlatformService>().As<IPlatformService>().SingleInstance();
            builder.RegisterType<LoggingManager>().As<ILoggingManager>().SingleInstance();
            builder.RegisterType<MobileDeviceInfo>().As<IMobileDeviceInfo>().SingleInstance();
            builder.RegisterType<ApplicationInfo>().As<IApplicationInfo>().SingleInstance();
            builder.RegisterModule<StorageModule>();
            builder.RegisterModule<WifiDirectModule>();
            builder.RegisterModule<BackgroundDownloaderModule>();
            builder.RegisterModule<ContactModule>();

            // The builder goes to App unbuilt; the activity keeps the App to resolve services
            // later.
            app = new App(builder);
            LoadApplication(app);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Only accessory attachment is handled; other intents just pass to the base class.
            if (intent.Action == UsbManager.ActionUsbAccessoryAttached)
            {
                app.Resolve<IUsbOperations>().InvokeUsbStateChanged();
            }
        }
    }
}
