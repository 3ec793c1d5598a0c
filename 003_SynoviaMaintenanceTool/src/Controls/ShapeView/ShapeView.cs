using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls.ShapeView
{
    /// <summary>
    /// Base for shapes that adds only bindable look properties. Defaults: white stroke one unit
    /// thick, and fill left at Color.Default.
    /// </summary>
    public abstract class ShapeView : View
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create<ShapeView, Color>(x => x.StrokeColor, Color.White);

        public static readonly BindableProperty StrokeThicknessProperty =
            BindableProperty.Create<ShapeView, float>(x => x.StrokeThickness, 1);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create<ShapeView, Color>(x => x.Color, Color.Default);
 
        /// <summary>
        /// The bindable name comes from the lambda, so bindings and styles address this as
        /// ImageSource.
        /// </summary>
        public static readonly BindableProperty RectImageSourceProperty =
            BindableProperty.Create<ShapeView, ImageSource>(x => x.ImageSource, null);

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public float StrokeThickness
        {
            get { return (float)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); } 
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(RectImageSourceProperty); }
            set { SetValue(RectImageSourceProperty, value); }
        }
    }

    /// <summary>
    /// Adds no members; it only gives the circle its own type.
    /// </summary>
    public class Circle : ShapeView
    {

    }

    public class Rectangle : ShapeView
    {
    }
}
