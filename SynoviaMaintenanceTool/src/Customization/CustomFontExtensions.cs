/*
 * Loads the regular and bold OpenSans typefaces from the app assets once, during type
 * initialization, so Forms.Context must already be set. Native text views and AppCompat buttons
 * get the bold face only when FontAttributes is exactly Bold; any other value, including Bold
 * combined with Italic, gets the regular face.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Widget;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Customization
{
    public static class CustomFontExtensions
    {
        public static readonly Typeface NormalFont = Typeface.CreateFromAsset(Forms.Context.Assets, "OpenSans-Regular.ttf");
        public static readonly Typeface BoldFont = Typeface.CreateFromAsset(Forms.Context.Assets, "OpenSans-Bold.ttf");

        public static void SetCustomFont(this TextView textView, Label label)
        {
            textView.Typeface = label.FontAttributes == FontAttributes.Bold ? BoldFont : NormalFont;
        }

        public static void SetCustomFont(this AppCompatButton appCompatButton, Xamarin.Forms.Button button)
        {
            appCompatButton.Typeface = button.FontAttributes == FontAttributes.Bold ? BoldFont : NormalFont;
        }
    }
}
