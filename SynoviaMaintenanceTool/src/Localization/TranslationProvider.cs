/*
 * Holds the app's current language, one of a fixed list of neutral cultures, and looks up texts
 * for it in the Language resources. The starting language is the saved one or the phone's UI
 * language, falling back to the first listed; each change is stored and announced through
 * LanguageChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fi.Synovia.MaintenanceTool.Resources;
using Synovia.Core.Localization;
using Synovia.Core.Storage;

namespace Synovia.MaintenanceTool.Localization
{
    /// <summary>
    /// Texts from the Language resources in the current language, a neutral culture kept in
    /// SettingsKey.Language. A key without a text comes back as itself.
    /// </summary>
    public class TranslationProvider : ITranslationProvider
    {
        private static readonly CultureInfo[] Languages = { new CultureInfo("en"), new CultureInfo("de") };

        private readonly ISettingsStorage settingsStorage;
        private CultureInfo currentLanguage;

        public TranslationProvider(ISettingsStorage settingsStorage)
        {
            this.settingsStorage = settingsStorage;
            var saved = settingsStorage.GetValue(SettingsKey.Language, null);
            // Example: nothing saved and UI culture de-AT gives de, which is kept; fr-FR gives fr,
            // which is unlisted and becomes en.
            currentLanguage = saved != null ? new CultureInfo(saved) : Neutral(CultureInfo.CurrentUICulture);
            if (!Languages.Any(l => l.Name == currentLanguage.Name))
            {
                currentLanguage = Languages[0];
            }
        }

        public event EventHandler<EventArgs> LanguageChanged;

        public IEnumerable<CultureInfo> AvailableLanguages => Languages;

        public CultureInfo CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                var language = Neutral(value);
                // Names are compared after Neutral, so setting en-GB while en is current stores
                // nothing and raises no event.
                if (language.Name == currentLanguage.Name)
                {
                    return;
                }
                currentLanguage = language;
                settingsStorage.SetValue(SettingsKey.Language, language.Name);
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Translate(string key)
        {
            return string.IsNullOrEmpty(key) ? string.Empty : Language.ResourceManager.GetString(key, currentLanguage) ?? key;
        }

        public string Translate(string key, params object[] args)
        {
            // Args are formatted with the current language's culture.
            return string.Format(currentLanguage, Translate(key), args);
        }

        private static CultureInfo Neutral(CultureInfo culture)
        {
            // Goes up at most one level: en-US gives en; a neutral or top-level culture is
            // returned as is.
            return culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture ? culture : culture.Parent;
        }
    }
}
