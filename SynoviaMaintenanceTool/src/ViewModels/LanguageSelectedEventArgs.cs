/*
 * Carries the culture chosen when a language is selected.
 */
using System.Globalization;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class LanguageSelectedEventArgs
    {
        public LanguageSelectedEventArgs(CultureInfo language)
        {
            Language = language;
        }

        public CultureInfo Language { get; }
    }
}
