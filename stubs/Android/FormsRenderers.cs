// Stand-in for Xamarin.Forms.Platform.Android's renderers: the web view renderer and the creation of
// renderers named by [assembly: ExportRenderer], as the platform does it.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((int) ((uint) (color.A * 255) << 24 | (uint) (color.R * 255) << 16 |
                                                             (uint) (color.G * 255) << 8 | (uint) (color.B * 255)));
        }
    }

    /// <summary>
    /// Shows a Xamarin.Forms WebView in an Android web view: loads its source and its go-back
    /// requests.
    /// </summary>
    public class WebViewRenderer : IVisualElementRenderer
    {
        private readonly Context context;

        public WebViewRenderer(Context context)
        {
            this.context = context;
        }

        public WebView Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public global::Android.Webkit.WebView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (WebView) element;
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(context);
            }
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, Element));
            ((IWebViewController) Element).GoBackRequested += (sender, args) => Control.GoBack();
            Element.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    Load();
                }
            };
            Load();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
        }

        private void Load()
        {
            // Only a UrlWebViewSource with a non-empty Url loads anything here; other sources,
            // such as HTML sources, show nothing, unlike Xamarin.Forms, whose renderer also loads
            // HTML into the view.
            if (Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
            {
                Control.LoadUrl(source.Url);
            }
        }
    }

    public static class Platform
    {
        /// <summary>
        /// The renderer an [assembly: ExportRenderer] names for the element's type or a base type,
        /// with the element set; null when none is named.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var exports = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributesData())
                .Where(a => a.AttributeType == typeof(ExportRendererAttribute))
                .Select(a => new { Target = (Type) a.ConstructorArguments[0].Value, Renderer = (Type) a.ConstructorArguments[1].Value })
                .ToList();
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                var export = exports.FirstOrDefault(e => e.Target == type);
                if (export != null)
                {
                    var renderer = (IVisualElementRenderer) Activator.CreateInstance(export.Renderer, context);
                    renderer.SetElement(element);
                    return renderer;
                }
            }
            // Gives null when no export matches the type or any base type, unlike Xamarin.Forms,
            // which falls back to a default renderer.
            return null;
        }
    }
}
