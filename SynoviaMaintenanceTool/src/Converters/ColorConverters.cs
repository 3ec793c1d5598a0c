using System;
using System.Globalization;
using Synovia.Core.Features;
using Synovia.MaintenanceTool.Controls;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Converters
{
    /// <summary>
    /// Base of the converters from a state to one of the app's colour resources.
    /// </summary>
    public abstract class ResourceColorConverter : IValueConverter
    {
        protected abstract string ColorKey(object state);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Color) Application.Current.Resources[ColorKey(value)];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Ready in the success colour, failed in the error colour, otherwise the subheader colour.
    /// </summary>
    public class FeatureInstallationStateToColorConverter : ResourceColorConverter
    {
        protected override string ColorKey(object state)
        {
            switch (state)
            {
                case FeatureInstallationState.Ready:
                    return "InfoSymbolColor";
                case FeatureInstallationState.Failed:
                    return "SynoviaTextColorError";
                default:
                    return "SynoviaTextColorSubheader";
            }
        }
    }

    /// <summary>
    /// The colour of a new version: an update green, a downgrade in the warning colour, a failure
    /// red.
    /// </summary>
    public class DeviceUpdateStateToColorConverter : ResourceColorConverter
    {
        protected override string ColorKey(object state)
        {
            switch (state)
            {
                case DeviceUpdateState.UpdateAvailable:
                case DeviceUpdateState.UpdateInProgress:
                case DeviceUpdateState.UpdateReady:
                    return "SynoviaTextColorUpdate";
                case DeviceUpdateState.UpdateAvailableDowngrading:
                    return "SynoviaTextColorUpdateDowngrading";
                case DeviceUpdateState.UpdateFailed:
                    return "SynoviaTextColorError";
                default:
                    return "SynoviaTextColorSubheader";
            }
        }
    }

    /// <summary>
    /// The colour of the current version: the primary text colour unless the update failed.
    /// </summary>
    public class DeviceUpdateStateToRegularColorConverter : ResourceColorConverter
    {
        protected override string ColorKey(object state)
        {
            return state is DeviceUpdateState.UpdateFailed ? "SynoviaTextColorError" : "SynoviaTextColorPrimary";
        }
    }
}
