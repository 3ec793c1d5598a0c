/*
 * Registers one shared TranslationProvider, so every resolver sees the same current language and
 * LanguageChanged event.
 */
using Autofac;
using Synovia.Core.Localization;

namespace Synovia.MaintenanceTool.Localization
{
    public class LocalizationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TranslationProvider>().As<ITranslationProvider>().SingleInstance();
        }
    }
}
