/*
 * A StackLayout control whose child layout is built from its XAML markup, with two one-way
 * bindable properties (a bool and a LayoutOptions) that callers or bindings can set.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    public partial class DeviceInfoView : StackLayout
    {
        /// <summary>
        /// Defaults to false, and one-way binding means values flow from the binding source into
        /// this view only.
        /// </summary>
        public static BindableProperty SingleLineInfoProperty =
            BindableProperty.Create(
                "SingleLineInfo",
                typeof(bool),
                typeof(DeviceInfoView),
                false,
                defaultBindingMode: BindingMode.OneWay);

        public bool SingleLineInfo
        {
            // Reads go through the bindable-property store, so this returns the bound or default
            // value.
            get { return (bool)GetValue(SingleLineInfoProperty); }
            set { SetValue(SingleLineInfoProperty, value); }
        }

        /// <summary>
        /// Defaults to LayoutOptions.Start when nothing sets it.
        /// </summary>
        public static BindableProperty SymbolVerticalAlignmentProperty =
            BindableProperty.Create(
                "SymbolVerticalAlignment",
                typeof(LayoutOptions),
                typeof(DeviceInfoView),
                LayoutOptions.Start,
                defaultBindingMode: BindingMode.OneWay);

        public LayoutOptions SymbolVerticalAlignment
        {
            get { return (LayoutOptions)GetValue(SymbolVerticalAlignmentProperty); }
            set { SetValue(SymbolVerticalAlignmentProperty, value); }
        }

        public DeviceInfoView()
        {
            // Builds the XAML-declared children. It must run before any of them are accessed.
            InitializeComponent();
        }
    }
}
