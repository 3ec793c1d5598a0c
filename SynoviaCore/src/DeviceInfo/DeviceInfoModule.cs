/*
 * Registers the device-info response parser, the provider and IctInfo with Autofac as single
 * instances, so each interface resolves to one shared object.
 */
using Autofac;

namespace Synovia.Core.DeviceInfo
{
    public class DeviceInfoModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DeviceInfoResponseParser>().As<IDeviceInfoResponseParser>().SingleInstance();
            builder.RegisterType<DeviceInfoProvider>().As<IDeviceInfoProvider>().SingleInstance();
            builder.RegisterType<IctInfo>().As<IIctInfo>().SingleInstance();
        }
    }
}
