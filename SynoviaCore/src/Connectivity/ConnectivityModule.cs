/*
 * Registers one shared Connectivity instance under all its interfaces, so consumers of
 * IHostAddress and IConnectivity see the same connection state and host address.
 */
using Autofac;
using Synovia.Core.WifiDirect;

namespace Synovia.Core.Connectivity
{
    public class ConnectivityModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Connectivity>()
                   .AsImplementedInterfaces()
                   .SingleInstance();
        }
    }
}
