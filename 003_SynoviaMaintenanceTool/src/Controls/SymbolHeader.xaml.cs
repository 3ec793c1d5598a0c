using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Controls
{
    public partial class SymbolHeader : ContentView
    {
        /// <summary>
        /// Must match the key App registers the header control template under.
        /// </summary>
        public const string DefaultSymbolHeaderStyle = "SymbolHeaderTemplate";

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SymbolHeader), string.Empty);

        public SymbolHeader()
        {
            InitializeComponent();

            // Resolved by key at runtime, so the header follows whichever template later sits
            // under that key.
            SetDynamicResource(ControlTemplateProperty, DefaultSymbolHeaderStyle);
        }
    }
}
