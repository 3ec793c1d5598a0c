/*
 * Registers TaskFactory as the single shared ITaskFactory instance in the Autofac container.
 */
using Autofac;

namespace Synovia.Core.Tasks
{
    public class TaskModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TaskFactory>().As<ITaskFactory>().SingleInstance();
        }
    }
}
