using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Synovia.Core.FirmwareUpdate;
using Synovia.MaintenanceTool.Views;
using Synovia.MaintenanceTool.Controls;

namespace Synovia.MaintenanceTool
{
    public partial class App : Application, IContainerResolver
    {
        private void RefreshNavigationBar()
        {
            navigationPage.BarTextColor = (Color)Resources["SynoviaTextColorPrimary"];

            var topPage = Navigation.NavigationStack.Last();
            var modalPage = Navigation.ModalStack.LastOrDefault();

            var firmwareUpdatePage = topPage as FirmwareUpdatePage;
            if (firmwareUpdatePage?.ViewModel?.State == FirmwareUpdateState.Done)
                UpdateNavigation(this, EventArgs.Empty);
            else if ((topPage is FeatureListPage && modalPage == null) || topPage is FirmwareUpdatesListPage || topPage is ErrorLogPage)
                UpdateNavigation(this, EventArgs.Empty);
        }

        private static ControlTemplate CreateSymbolTextTemplate()
        {
            return new ControlTemplate(() =>
            {
                var symbol = new SynoviaSymbol { VerticalTextAlignment = TextAlignment.Center };
                symbol.SetBinding(Label.TextProperty, new TemplateBinding("Symbol"));
                symbol.SetBinding(VisualElement.StyleProperty, new TemplateBinding("SymbolStyle"));

                var text = new Label { VerticalTextAlignment = TextAlignment.Center };
                text.SetBinding(Label.TextProperty, new TemplateBinding("Text"));
                text.SetBinding(VisualElement.StyleProperty, new TemplateBinding("TextStyle"));

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Children = { symbol, text }
                };
            });
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(App));
            DateTimeToLocalizedTimeConverter = this.FindByName<Synovia.MaintenanceTool.Converters.DateTimeToLocalizedTimeConverter>("DateTimeToLocalizedTimeConverter");
            DateTimeToLocalizedDateConverter = this.FindByName<Synovia.MaintenanceTool.Converters.DateTimeToLocalizedDateConverter>("DateTimeToLocalizedDateConverter");
            DateTimeToLocalizedStringConverter = this.FindByName<Synovia.MaintenanceTool.Converters.DateTimeToLocalizedStringConverter>("DateTimeToLocalizedStringConverter");
        }
    }
}
