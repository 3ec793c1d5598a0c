/*
 * Small one-way converters for XAML bindings: upper-casing text, flipping a flag, showing an
 * element only for non-empty text, and choosing a signal symbol. Each one maps its input directly.
 * Only NegateBooleanConverter converts back, with the same rule in both directions.
 */
using System;
using System.Globalization;
using Synovia.Core.Connectivity;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Converters
{
    public class ToUpperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null. Any other value goes through ToString and is upper-cased with the
            // binding's culture, so Turkish turns "i" into "İ".
            return value?.ToString().ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives false; false, null and non-bool values all give true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rule as Convert, so a two-way binding passes the negated value back.
            return !(value is bool b && b);
        }
    }

    /// <summary>
    /// Visible for a non-empty string.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values count as empty and give false; whitespace such as " " is not empty
            // and gives true.
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The signal strength symbol from the app's resources; no signal shows none.
    /// </summary>
    public class SignalStrengthToSymbolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The resource names below must match the app's resource keys exactly.
            switch (value)
            {
                case SignalStrength.Good:
                    return Application.Current.Resources["SignalStrenthGoodSymbol"];
                case SignalStrength.Weak:
                    return Application.Current.Resources["SignalStrenthWeakSymbol"];
                default:
                    // Any other strength, as well as null or a value of another type, gives an
                    // empty string rather than null, so the symbol text is simply blank.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
