/*
 * Registers the firmware update services with Autofac as single instances, so every resolver
 * shares one updater of each kind and the cancellation state it holds.
 */
using Autofac;
using Synovia.Core.FirmwareUpdate.Cecilia;

namespace Synovia.Core.FirmwareUpdate
{
    public class FirmwareUpdateModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<X8FirmwareUpdater>().As<IX8FirmwareUpdater>().SingleInstance();
            builder.RegisterType<FirmwareUpdateOperations>().As<IFirmwareUpdateOperations>().SingleInstance();
            builder.RegisterType<FirmwareUpdateResponseParser>().As<IFirmwareUpdateResponseParser>().SingleInstance();
            builder.RegisterType<CeciliaFirmwareUpdater>().As<ICeciliaFirmwareUpdater>().SingleInstance();
        }
    }
}
