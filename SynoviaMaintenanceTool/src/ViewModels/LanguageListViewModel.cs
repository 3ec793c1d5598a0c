/*
 * Lists the translation provider's languages sorted by native name, and switches the provider's
 * current language when one of them is selected.
 */
using System.Collections.Generic;
using System.Linq;
using Synovia.Core.Localization;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class LanguageListViewModel
    {
        private readonly ITranslationProvider translationProvider;

        public LanguageListViewModel(ITranslationProvider translationProvider)
        {
            this.translationProvider = translationProvider;
            // Select is lazy, so view models and their event handlers are created again each time
            // Languages is enumerated.
            Languages = translationProvider.AvailableLanguages
                .OrderBy(l => l.NativeName)
                .Select(CreateLanguageViewModel);
        }


        public IEnumerable<LanguageViewModel> Languages { get; }

        private LanguageViewModel CreateLanguageViewModel(System.Globalization.CultureInfo cultureInfo)
        {
            var languageViewModel = new LanguageViewModel(cultureInfo);
            languageViewModel.Selected += OnLanguageSelected;
            return languageViewModel;
        }

        /// <summary>
        /// Handles the Selected event of every language view model; the chosen culture becomes the
        /// provider's current language.
        /// </summary>
        private void OnLanguageSelected(object sender, LanguageSelectedEventArgs e)
        {
            translationProvider.CurrentLanguage = e.Language;
        }
    }
}
