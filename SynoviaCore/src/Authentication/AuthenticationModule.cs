/*
 * Registers one authentication agent in Autofac. It is auto-activated, so it subscribes to
 * challenge events when the container is built.
 */
using Autofac;

namespace Synovia.Core.Authentication
{
    public class AuthenticationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AuthenticationAgent>().SingleInstance()
                .AutoActivate();
        }
    }
}
