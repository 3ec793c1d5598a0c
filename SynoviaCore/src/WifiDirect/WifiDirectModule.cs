using Autofac;
using Synovia.Core.Authentication;

namespace Synovia.Core.WifiDirect
{
    /// <summary>
    /// The phone's WiFi Direct layer, one shared instance each; the broadcast receiver is
    /// registered with Android when first resolved.
    /// </summary>
    public class WifiDirectModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WifiBroadcastReceiver>().As<IWifiBroadcastReceiver>().SingleInstance()
                .OnActivated(e => e.Context.Resolve<IContextProvider>().Context.RegisterReceiver(e.Instance, WifiBroadcastReceiver.CreateIntentFilter()));
            builder.RegisterType<WifiDirectConnection>().As<IWifiDirectConnection>().SingleInstance();
            builder.RegisterType<WifiDirectDeviceScanner>().As<IWifiDirectDeviceScanner>().SingleInstance();
            builder.RegisterType<IctHostInfoReceiver>().As<IIctHostInfoReceiver>().As<IAuthenticationInterface>().SingleInstance();
            builder.RegisterType<IctHostInfoParser>().As<IIctHostInfoParser>().SingleInstance();
        }
    }
}
