/*
 * Formats times and dates in the language the translation provider reports when each call is made,
 * so results follow a language switch without rebuilding anything. The three XAML converters are
 * created by pages without constructor arguments. Each reaches the formatter through its own
 * static property, and each of the three properties must be set before a binding converts a
 * DateTime; while one is null, its Convert throws a NullReferenceException.
 */
using System;
using System.Globalization;
using Synovia.Core.Localization;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Converters
{
    /// <summary>
    /// Times and dates in the formats of the app's current language.
    /// </summary>
    public class DateTimeConverter : IDateTimeConverter
    {
        private readonly ITranslationProvider translationProvider;

        public DateTimeConverter(ITranslationProvider translationProvider)
        {
            this.translationProvider = translationProvider;
        }

        public string DateTimeToLocalizedTimeString(DateTime dateTime)
        {
            // "t" is the culture's short time pattern: 14:05 gives "2:05 PM" in US English and
            // "14:05" in German.
            return dateTime.ToString("t", translationProvider.CurrentLanguage);
        }

        public string DateTimeToLocalizedDateString(DateTime dateTime)
        {
            // "d" is the culture's short date pattern, so the order of day, month and year depends
            // on the current language.
            return dateTime.ToString("d", translationProvider.CurrentLanguage);
        }
    }

    public class DateTimeToLocalizedTimeConverter : IValueConverter
    {
        /// <summary>
        /// Set once the app's container is built; pages create their own instances.
        /// </summary>
        public static IDateTimeConverter DateTimeConverter { get; set; }

        /// <summary>
        /// The binding's culture argument is ignored; only the translation provider decides the
        /// format.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any value that is not a DateTime give null, which leaves the bound text
            // empty.
            return value is DateTime dateTime ? DateTimeConverter.DateTimeToLocalizedTimeString(dateTime) : null;
        }

        /// <summary>
        /// These converters only work in one-way bindings; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DateTimeToLocalizedDateConverter : IValueConverter
    {
        public static IDateTimeConverter DateTimeConverter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? DateTimeConverter.DateTimeToLocalizedDateString(dateTime) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Date and time together.
    /// </summary>
    public class DateTimeToLocalizedStringConverter : IValueConverter
    {
        public static IDateTimeConverter DateTimeConverter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Date first, then a single space, then the time, both in the provider's current
            // language.
            return value is DateTime dateTime
                ? DateTimeConverter.DateTimeToLocalizedDateString(dateTime) + " " + DateTimeConverter.DateTimeToLocalizedTimeString(dateTime)
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
