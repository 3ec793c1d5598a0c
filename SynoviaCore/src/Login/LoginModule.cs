/*
 * Registers the sign-in services as single instances, so everything resolved from one container
 * shares one Auth0, one key-holding CryptographyUtility and one of each of the other two.
 */
using Autofac;

namespace Synovia.Core.Login
{
    public class LoginModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Auth0>().As<IAuth0>().SingleInstance();
            builder.RegisterType<LoginUtility>().As<ILoginUtility>().SingleInstance();
            builder.RegisterType<CryptographyUtility>().As<ICryptographyUtility>().SingleInstance();
            builder.RegisterType<RecoverPassword>().As<IRecoverPassword>().SingleInstance();
        }
    }
}
