using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Autofac;
using Cloud;
using Machine;
using Synovia.Core.Authentication;
using Synovia.Core.Backup;
using Synovia.Core.Connectivity;
using Synovia.Core.DeviceInfo;
using Synovia.Core.ErrorLog;
using Synovia.Core.Features;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Http;
using Synovia.Core.IoT;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;
using Synovia.Core.LicenseStatus;
using Synovia.Core.Login;
using Synovia.Core.Localization;
using Synovia.Core.PeriodicTask;
using Synovia.Core.Reporting;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Synovia.Core.USB;
using Synovia.Core.Wbf;
using Synovia.Core.WifiDirect;

namespace Synovia.Core.Tests
{
    /// <summary>
    /// Test helper: the core's modules in one container, as the phone builds them, with the machine
    /// stand-in in range.
    /// </summary>
    public sealed class MachineConnection : IDisposable
    {
        public MachineConnection()
        {
            var builder = new ContainerBuilder();
            foreach (var module in new Autofac.Module[]
            {
                new HttpModule(), new TaskModule(), new PeriodicTaskModule(), new StorageModule(), new IoTModule(),
                new KbfModule(), new LicenseDataModule(), new WbfModule(), new ConnectivityModule(), new WifiDirectModule(),
                new AuthenticationModule(), new UsbDataModule(), new DeviceInfoModule(), new ErrorLogModule(),
                new FeaturesModule(), new BackupModule(), new SerialNumberStatusModule(), new LoginModule(), new ReportingModule(), new FirmwareUpdateModule()
            })
            {
                builder.RegisterModule(module);
            }
            // Each TestContextProvider sets a new temporary data folder, so every fixture starts
            // with empty storage.
            builder.RegisterInstance(new TestContextProvider()).As<IContextProvider>();
            builder.RegisterType<KeyTranslationProvider>().As<ITranslationProvider>();
            builder.RegisterType<MobileDeviceInfo.MobileDeviceInfo>().As<MobileDeviceInfo.IMobileDeviceInfo>();
            builder.RegisterType<ApplicationInfo>().As<IApplicationInfo>();
            Container = builder.Build();
            Machine = new MachineStandIn();
            // Brought into range here so that the scan in FindMachineAsync can see it.
            Machine.ComeInRange();
            Cloud = new CloudServer();
            // Written only after the cloud server exists, since its URLs come from it; services
            // that read these keys then reach the local server.
            var settings = Container.Resolve<ISettingsStorage>();
            settings.SetValue(SettingsKey.SignInUrl, Cloud.SignInUrl);
            settings.SetValue(SettingsKey.ReportUrl, Cloud.ReportUrl);
        }

        public IContainer Container { get; }

        public MachineStandIn Machine { get; }

        public CloudServer Cloud { get; }

        public IConnectivity Connectivity => Container.Resolve<IConnectivity>();

        public T Resolve<T>() => Container.Resolve<T>();

        public async Task<IConnectibleDevice> FindMachineAsync()
        {
            var scanner = Container.Resolve<IWifiDirectDeviceScanner>();
            scanner.StartScanner();
            await scanner.RescanDeviceAsync(Machine.Peer.DeviceAddress, TimeSpan.FromSeconds(5));
            return System.Linq.Enumerable.First(scanner.Devices, d => d.Name == Machine.State.SerialNumber);
        }

        public async Task ConnectAsync()
        {
            // The device is found first and then connected; a false result becomes an exception,
            // so a test fails at the connect step rather than later.
            if (!await Connectivity.EstablishConnectionAsync(await FindMachineAsync()))
            {
                throw new InvalidOperationException("The machine stand-in did not connect");
            }
        }

        public void Dispose()
        {
            Connectivity.ReleaseConnection();
            Machine.Dispose();
            Cloud.Dispose();
            Container.Dispose();
        }

        /// <summary>
        /// Test helper: the app's translations are not part of the core; keys stand for texts.
        /// </summary>
        private class KeyTranslationProvider : ITranslationProvider
        {
            /// <summary>
            /// Both overloads return the key unchanged and ignore any arguments, so tests compare
            /// texts against keys.
            /// </summary>
            public string Translate(string key) => key;
            public string Translate(string key, params object[] args) => key;
            public CultureInfo CurrentLanguage { get; set; } = new CultureInfo("en");
            public IEnumerable<CultureInfo> AvailableLanguages => new[] { CurrentLanguage };
            public event EventHandler<EventArgs> LanguageChanged;
        }
    }
}
