/*
 * Bindable appearance settings for a progress bar. They hold values only: nothing here draws them,
 * and no property reacts to changes. Colours default to Color.Default. Radius and width default to
 * zero.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    /// <summary>
    /// A progress bar with its own bar, background and border colours, border radius and width,
    /// which the platform renderer draws.
    /// </summary>
    public class ExtendedProgressBar : ProgressBar
    {
        /// <summary>
        /// Each default must have exactly the declared type (here Color) or BindableProperty.Create
        /// rejects it.
        /// </summary>
        public static readonly BindableProperty BarColorProperty =
            BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(ExtendedProgressBar), Color.Default);

        public static readonly BindableProperty BarBackgroundColorProperty =
            BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(ExtendedProgressBar), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedProgressBar), Color.Default);

        /// <summary>
        /// The default is written 0f, not 0, because an int would not match the declared float
        /// type.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(float), typeof(ExtendedProgressBar), 0f);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ExtendedProgressBar), 0f);

        public Color BarColor
        {
            get => (Color) GetValue(BarColorProperty);
            set => SetValue(BarColorProperty, value);
        }

        public Color BarBackgroundColor
        {
            get => (Color) GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color) GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public float BorderRadius
        {
            // This unboxing cast needs a stored float; a boxed int or double set through SetValue
            // would throw here.
            get => (float) GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public float BorderWidth
        {
            get => (float) GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
