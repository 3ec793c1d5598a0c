/*
 * Registers the installer, its HTTP operations and the response parser with Autofac, each as one
 * shared instance behind its interface.
 */
using Autofac;

namespace Synovia.Core.Features
{
	public class FeaturesModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<FeatureInstaller>().As<IFeatureInstaller>().SingleInstance();
			builder.RegisterType<FeatureInstallOperations>().As<IFeatureInstallOperations>().SingleInstance();
			builder.RegisterType<FeatureInstallationResponseParser>().As<IFeatureInstallationResponseParser>()
				.SingleInstance();
		}
	}
}
