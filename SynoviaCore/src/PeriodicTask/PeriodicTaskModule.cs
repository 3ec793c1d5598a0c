using Autofac;

namespace Synovia.Core.PeriodicTask
{
    /// <summary>
    /// Each user gets its own periodic task.
    /// </summary>
    public class PeriodicTaskModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PeriodicTask>().As<IPeriodicTask>().InstancePerDependency();
        }
    }
}
