/*
 * Registers the licence data parser, which has no state, as one shared instance.
 */
using Autofac;

namespace Synovia.Core.LicenseData
{
    public class LicenseDataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LicenseDataParser>().As<ILicenseDataParser>().SingleInstance();
        }
    }
}
