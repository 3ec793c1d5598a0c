/*
 * Registers Reporter with Autofac as the single shared IReporter for the whole container.
 */
using Autofac;

namespace Synovia.Core.Reporting
{
	public class ReportingModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder
				.RegisterType<Reporter>()
				.As<IReporter>()
				.SingleInstance();
		}
	}
}
