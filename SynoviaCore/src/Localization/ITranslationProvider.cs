/*
 * Looks up translations by key, with an overload that takes params format arguments. It also has a
 * settable current culture, the list of selectable cultures, and an event raised when the language
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Synovia.Core.Localization
{
    public interface ITranslationProvider
    {
        string Translate(string key);

        string Translate(string key, params object[] args);

        CultureInfo CurrentLanguage { get; set; }

        IEnumerable<CultureInfo> AvailableLanguages { get; }

        event EventHandler<EventArgs> LanguageChanged;
    }
}
