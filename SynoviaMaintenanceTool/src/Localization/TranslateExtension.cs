using System;
using System.Globalization;
using Synovia.Core.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Localization
{
    /// <summary>
    /// {Translate Key} in XAML: the key's text in the current language, passed through Converter
    /// when one is given.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public IValueConverter Converter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var translationProvider = (Application.Current as IContainerResolver)?.Resolve<ITranslationProvider>();
            string text = translationProvider?.Translate(Text) ?? Text;
            return Converter == null ? text : Converter.Convert(text, typeof(string), null, CultureInfo.CurrentCulture);
        }
    }
}
