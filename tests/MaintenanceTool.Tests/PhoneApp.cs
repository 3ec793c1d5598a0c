using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cloud;
using Machine;
using Synovia.Core.Storage;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Tests
{
    /// <summary>
    /// Test helper: the app as MainActivity starts it, on a fresh data folder, with the machine and
    /// cloud stand-ins running and the app's addresses pointed at them.
    /// </summary>
    public sealed class PhoneApp : IDisposable
    {
        public PhoneApp()
        {
            Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "phone-tests", Guid.NewGuid().ToString());
            Machine = new MachineStandIn();
            Machine.ComeInRange();
            Cloud = new CloudServer();
            Activity = new MainActivity();
            var settings = new SettingsStorage(new InternalStorage(Activity));
            settings.SetValue(SettingsKey.SignInUrl, Cloud.SignInUrl);
            settings.SetValue(SettingsKey.ReportUrl, Cloud.ReportUrl);
            settings.SetValue(SettingsKey.DataStoreUrl, Cloud.DataStoreUrl);
            Forms.RunOnMainThread(() =>
            {
                Activity.PerformCreate(null);
                return true;
            });
            Forms.WaitForMainThread();
        }

        public MachineStandIn Machine { get; }

        public CloudServer Cloud { get; }

        public MainActivity Activity { get; }

        public App App => (App) Activity.LoadedApplication;

        public T Resolve<T>() => App.Resolve<T>();

        /// <summary>
        /// The page on top: a modal page, else the top of the navigation stack.
        /// </summary>
        public Page CurrentPage => Forms.RunOnMainThread(() =>
        {
            var navigation = ((NavigationPage) ((MasterDetailPage) App.MainPage).Detail).Navigation;
            return navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last();
        });

        /// <summary>
        /// Waits until the condition holds, checking it on the main thread.
        /// </summary>
        public async Task<bool> WaitFor(Func<bool> condition, int seconds = 10)
        {
            for (int i = 0; i < seconds * 20; i++)
            {
                if (Forms.RunOnMainThread(condition))
                {
                    return true;
                }
                await Task.Delay(50);
            }
            return false;
        }

        public void Dispose()
        {
            Machine.Dispose();
            Cloud.Dispose();
        }
    }
}
