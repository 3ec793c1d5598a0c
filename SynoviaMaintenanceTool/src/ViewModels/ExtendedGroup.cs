/*
 * Keeps a group's displayed key in the current language. The constructor translates the key and
 * subscribes to the provider's language event; each change re-translates and announces the new
 * Key; Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Synovia.Core.Localization;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class ExtendedGroup<TViewModel> : Group<string, TViewModel>, IDisposable
    {
        private readonly string translationKey;
        private readonly ITranslationProvider translationProvider;

        public string Symbol { get; }

        public ExtendedGroup(string translationKey, string symbol, ITranslationProvider translationProvider, IEnumerable<TViewModel> initialItems = null)
            : base(translationKey, initialItems)
        {
            this.Symbol = symbol;
            this.translationKey = translationKey;
            this.translationProvider = translationProvider;

            // The base constructor received the untranslated key, so it is replaced with its
            // translation right away.
            Key = translationProvider.Translate(translationKey);

            translationProvider.LanguageChanged += this.OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            Key = translationProvider.Translate(translationKey);

            // Raised explicitly so bound views pick up the new translated Key.
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
        }

        public void Dispose()
        {
            // Without this, the provider's event keeps a reference to the group.
            translationProvider.LanguageChanged -= this.OnLanguageChanged;
        }
    }
}
