// Stand-in for Android.OS.Build, display metrics, the package manager and Java.Util.Locale of
// Mono.Android: the phone this stand-in plays. The values are hooks a host may set.
using System.Globalization;

namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer { get; set; } = "Stand-in";

        public static string Model { get; set; } = "Phone host";

        public static class VERSION
        {
            public static string Release { get; set; } = "11";
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Hook: the version name of the installed app.
        /// </summary>
        public static string VersionName { get; set; } = "1.0";

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = VersionName };
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();

        public string Language => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
    }
}
