/*
 * Autofac module that registers ContactUtility as the single shared IContactUtility in the
 * container.
 */
using Autofac;

namespace Synovia.Core.Contact
{
    public class ContactModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ContactUtility>().As<IContactUtility>().SingleInstance();
        }
    }
}
