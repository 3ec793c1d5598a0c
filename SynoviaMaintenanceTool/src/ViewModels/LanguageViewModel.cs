/*
 * Wraps one culture for display by its native name; running its command raises Selected with that
 * culture, which LanguageListViewModel turns into the current language.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class LanguageViewModel
    {
        private readonly CultureInfo cultureInfo;

        public LanguageViewModel(CultureInfo cultureInfo)
        {
            this.cultureInfo = cultureInfo;
        }

        public string Name => cultureInfo.NativeName;

        public ICommand SelectedCommand =>
            new Command(OnSelected);

        private void OnSelected()
        {
            Selected?.Invoke(this, new LanguageSelectedEventArgs(cultureInfo));
        }

        public event EventHandler<LanguageSelectedEventArgs> Selected;
    }
}
