// Part of the phone host: plays Android for the app. It starts the machine and cloud stand-ins on
// loopback, gives the app a data folder, points its addresses at the stand-ins, creates MainActivity
// and calls OnCreate on the UI thread as Android does, and delivers USB and lifecycle events.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using Android.Content;
using Android.Hardware.Usb;
using Cloud;
using Machine;
using ReactiveUI;
using Synovia.Core.Storage;
using Synovia.MaintenanceTool;
using Xamarin.Forms;

namespace PhoneHost
{
    public sealed class Phone : IDisposable
    {
        public Phone(string dataFolder)
        {
            Android.App.Application.DataDirectory = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Android.Util.Log.Output = new StreamWriter(Path.Combine(dataFolder, "logcat.txt"), true);
            Machine = new MachineStandIn();
            Machine.ComeInRange();
            Cloud = new CloudServer();
            Activity = new MainActivity();
            var settings = new SettingsStorage(new InternalStorage(Activity));
            settings.SetValue(SettingsKey.SignInUrl, Cloud.SignInUrl);
            settings.SetValue(SettingsKey.ReportUrl, Cloud.ReportUrl);
            settings.SetValue(SettingsKey.DataStoreUrl, Cloud.DataStoreUrl);
            // As on Android, ReactiveUI's main thread work runs on the UI thread, inline when it is
            // already there.
            RxApp.MainThreadScheduler = Forms.RunOnMainThread(() => new SynchronizationContextScheduler(SynchronizationContext.Current, false));
            Forms.RunOnMainThread(() =>
            {
                Activity.PerformCreate(null);
                return true;
            });
        }

        public MachineStandIn Machine { get; }

        public CloudServer Cloud { get; }

        public MainActivity Activity { get; private set; }

        public App App => (App) Activity.LoadedApplication;

        public T Resolve<T>() => App.Resolve<T>();

        public MasterDetailPage Root => (MasterDetailPage) App.MainPage;

        public INavigation Navigation => ((NavigationPage) Root.Detail).Navigation;

        /// <summary>
        /// The page on top: a modal page, else the top of the navigation stack.
        /// </summary>
        public Page CurrentPage => Forms.RunOnMainThread(() => Navigation.ModalStack.LastOrDefault() ?? Navigation.NavigationStack.Last());

        /// <summary>
        /// The machine's accessory is plugged in; Android hands the attach intent to the activity.
        /// </summary>
        public void PlugUsbIn()
        {
            Machine.Usb.PlugIn();
            Forms.RunOnMainThread(() =>
            {
                Activity.PerformNewIntent(new Intent(UsbManager.ActionUsbAccessoryAttached));
                return true;
            });
        }

        public void UnplugUsb()
        {
            Machine.Usb.Unplug();
        }

        public void Sleep()
        {
            Forms.RunOnMainThread(() =>
            {
                App.SendSleep();
                return true;
            });
        }

        public void Resume()
        {
            Forms.RunOnMainThread(() =>
            {
                App.SendResume();
                return true;
            });
        }

        /// <summary>
        /// Android ends the app's process in the background and the user opens the app again: a new
        /// activity is created and started, while the stand-ins and Android's services go on.
        /// </summary>
        public void Restart()
        {
            Forms.RunOnMainThread(() =>
            {
                Android.App.Application.EndProcess();
                Activity = new MainActivity();
                Activity.PerformCreate(null);
                return true;
            });
        }

        public void Dispose()
        {
            Machine.Dispose();
            Cloud.Dispose();
        }
    }
}
