/*
 * Registers the KBF parser, writer and record factory as singletons; none of them has fields, so
 * one instance serves all callers.
 */
using Autofac;

namespace Synovia.Core.Kbf
{
    public class KbfModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<KbfParser>().As<IKbfParser>().SingleInstance();
            builder.RegisterType<KbfWriter>().As<IKbfWriter>().SingleInstance();
            builder.RegisterType<KbfRecordFactory>().As<IKbfRecordFactory>().SingleInstance();
        }
    }
}
