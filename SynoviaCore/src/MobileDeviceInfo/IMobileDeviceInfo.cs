/*
 * Describes the host device. Screen size in inches and pixel dimensions are nullable, so an
 * unknown value can be null. The rest are language, manufacturer, model, OS name and version, and
 * the current culture.
 */
using System.Globalization;

namespace Synovia.Core.MobileDeviceInfo
{
    public interface IMobileDeviceInfo
    {
        double? ScreenSizeInches { get; }
        int? ScreenHeightPixels { get; }
        int? ScreenWidthPixels { get; }
        string Language { get; }
        string Manufacturer { get; }
        string Model { get; }
        string Os { get; }
        string OsVersion { get; }
        CultureInfo CurrentCultureInfo { get; }
    }
}
