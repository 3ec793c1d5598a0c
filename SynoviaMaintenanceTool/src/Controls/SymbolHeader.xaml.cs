/*
 * Defines a templated view that holds a text and a symbol string, each with its own optional
 * Style, all as bindable properties. Its constructor ties ControlTemplate to a resource key
 * instead of a fixed template, so the look comes from whichever template the application resources
 * hold under that key.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    /// <summary>
    /// A symbol beside a text, each with its own style; drawn by the app's SymbolHeaderTemplate.
    /// </summary>
    public partial class SymbolHeader : ContentView
    {
        /// <summary>
        /// Holds a resource key that names a ControlTemplate, which App.InitializeComponent adds
        /// under the same key.
        /// </summary>
        public const string DefaultSymbolHeaderStyle = "SymbolHeaderTemplate";

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SymbolHeader), string.Empty);

        /// <summary>
        /// Null by default; the SymbolSubheaderStyle resource sets it to the subheader text style.
        /// </summary>
        public static readonly BindableProperty TextStyleProperty =
            BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(SymbolHeader), null);
        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        public static readonly BindableProperty SymbolProperty =
            BindableProperty.Create(nameof(Symbol), typeof(string), typeof(SymbolHeader), string.Empty);
        public string Symbol
        {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        /// <summary>
        /// Null by default, so the template's own symbol look applies until a style is given.
        /// </summary>
        public static readonly BindableProperty SymbolStyleProperty =
            BindableProperty.Create(nameof(SymbolStyle), typeof(Style), typeof(SymbolHeader), null);
        public Style SymbolStyle
        {
            get { return (Style)GetValue(SymbolStyleProperty); }
            set { SetValue(SymbolStyleProperty, value); }
        }

        public SymbolHeader()
        {
            // A dynamic resource keeps following the key, so the template is looked up through the
            // resource tree and is reapplied if that entry is replaced.
            SetDynamicResource(ControlTemplateProperty, DefaultSymbolHeaderStyle);
        }
    }
}
