/*
 * Declares a view whose shape, border, corners, fill, gradient, colour and image are bindable
 * properties, with no drawing code of its own. Each property is a typed wrapper that casts the
 * result of GetValue on its BindableProperty and passes new values to SetValue, so bindings,
 * styles and code all share one stored value. Circle and Rectangle add no members and differ from
 * ShapeView only by their type.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls.ShapeView
{
    /// <summary>
    /// A shape with bindable look properties, drawn by the platform renderer. Defaults: white
    /// border one unit wide, and fill left at Color.Default.
    /// </summary>
    public class ShapeView : View
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ShapeView), Color.White);

        /// <summary>
        /// Registered with typeof(float) and a float default of 1f, so the value is read back as a
        /// float.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ShapeView), 1f);

        /// <summary>
        /// Defaults to ShapeType.Box when nothing sets it.
        /// </summary>
        public static readonly BindableProperty ShapeTypeProperty =
            BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ShapeView), ShapeType.Box);

        /// <summary>
        /// Defaults to 0f, and like BorderWidth it is stored as a float.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ShapeView), 0f);

        /// <summary>
        /// Defaults to FillType.Solid; the gradient colours below are separate properties and are
        /// not read here.
        /// </summary>
        public static readonly BindableProperty FillTypeProperty =
            BindableProperty.Create(nameof(FillType), typeof(FillType), typeof(ShapeView), FillType.Solid);

        /// <summary>
        /// Both gradient colours default to Color.Default, the same default as the fill colour.
        /// </summary>
        public static readonly BindableProperty GradientStartColorProperty =
            BindableProperty.Create(nameof(GradientStartColor), typeof(Color), typeof(ShapeView), Color.Default);

        public static readonly BindableProperty GradientEndColorProperty =
            BindableProperty.Create(nameof(GradientEndColor), typeof(Color), typeof(ShapeView), Color.Default);

        /// <summary>
        /// Registered under the name "Color", which is also the name of the Color type used for its
        /// value.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ShapeView), Color.Default);
 
        /// <summary>
        /// The bindable name is ImageSource, so bindings and styles address this as ImageSource.
        /// </summary>
        public static readonly BindableProperty RectImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ShapeView), null);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public float BorderWidth
        {
            get { return (float)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public ShapeType ShapeType
        {
            get { return (ShapeType)GetValue(ShapeTypeProperty); }
            set { SetValue(ShapeTypeProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public FillType FillType
        {
            get { return (FillType)GetValue(FillTypeProperty); }
            set { SetValue(FillTypeProperty, value); }
        }

        public Color GradientStartColor
        {
            get { return (Color)GetValue(GradientStartColorProperty); }
            set { SetValue(GradientStartColorProperty, value); }
        }

        public Color GradientEndColor
        {
            get { return (Color)GetValue(GradientEndColorProperty); }
            set { SetValue(GradientEndColorProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); } 
        }

        /// <summary>
        /// Reads and writes RectImageSourceProperty, whose default is null, so there is no image
        /// until one is set.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(RectImageSourceProperty); }
            set { SetValue(RectImageSourceProperty, value); }
        }
    }

    /// <summary>
    /// Sets no defaults of its own, so its ShapeType still starts as Box unless a style, binding or
    /// caller sets it.
    /// </summary>
    public class Circle : ShapeView
    {

    }

    /// <summary>
    /// Like Circle, adds nothing to ShapeView and keeps every ShapeView default.
    /// </summary>
    public class Rectangle : ShapeView
    {
    }
}
