/*
 * Reads each value from Android anew on every access and caches nothing, so display or locale
 * changes show on the next read.
 */
using System;
using System.Globalization;
using Android.OS;
using Java.Util;

namespace Synovia.Core.MobileDeviceInfo
{
    /// <summary>
    /// The phone's make, system and screen, from the Android API.
    /// </summary>
    public class MobileDeviceInfo : IMobileDeviceInfo
    {
        private readonly IContextProvider contextProvider;

        public MobileDeviceInfo(IContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        private Android.Util.DisplayMetrics Display => contextProvider.Context.Resources.DisplayMetrics;

        /// <summary>
        /// Pixels divided by dots per inch give each side in inches, and the diagonal is rounded to
        /// one decimal. For example, 1080 by 1920 at 400 dpi gives 2.7 and 4.8, and sqrt(30.33)
        /// rounds to 5.5.
        /// </summary>
        public double? ScreenSizeInches => Math.Round(Math.Sqrt(Math.Pow(Display.WidthPixels / Display.Xdpi, 2) +
                                                                Math.Pow(Display.HeightPixels / Display.Ydpi, 2)), 1);

        public int? ScreenHeightPixels => Display.HeightPixels;

        public int? ScreenWidthPixels => Display.WidthPixels;

        public string Language => Locale.Default.Language;

        public string Manufacturer => Build.Manufacturer;

        public string Model => Build.Model;

        public string Os => "Android";

        public string OsVersion => Build.VERSION.Release;

        /// <summary>
        /// Built from the language code alone, so the culture is neutral and has no region.
        /// </summary>
        public CultureInfo CurrentCultureInfo => new CultureInfo(Locale.Default.Language);
    }
}
