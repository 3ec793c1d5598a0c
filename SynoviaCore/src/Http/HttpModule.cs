/*
 * Registers HttpOperations as the single shared IHttpOperations.
 */
using Autofac;

namespace Synovia.Core.Http
{
    public class HttpModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<HttpOperations>().As<IHttpOperations>().SingleInstance();
        }
    }
}
