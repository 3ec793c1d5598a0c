/*
 * Fills Application.Resources with symbol strings, colours, styles, converters and templates.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool
{
    public partial class App : Application, IContainerResolver
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("DeleteSymbol", "ž");
            resources.Add("ImportSymbol", "ė");
            resources.Add("DataStoreSymbol", "đ");
            resources.Add("ConnectSymbol", "Ø");
            resources.Add("InstallSymbol", "«");
            resources.Add("ReadySymbol", "ó");
            resources.Add("WarningSymbol", "o");
            resources.Add("WeldingSystemSymbol", "¡");
            resources.Add("LanguageSymbol", "ü");
            resources.Add("SettingsSymbol", "©");
            resources.Add("InfoSymbol", "}");
            resources.Add("SynoviaLogo", "Ģ");
            resources.Add("WifiSymbol", "Ā");
            resources.Add("ToolsSymbol", "s");
            resources.Add("NotConnectedSymbol", "ÿ");
            resources.Add("DownArrow", "ù");
            resources.Add("RightArrow", "÷");
            resources.Add("SignalStrenthGoodSymbol", "Ø");
            resources.Add("SignalStrenthWeakSymbol", "Ù");

            resources.Add("SynoviaColorAccent", Color.FromHex("#FF7400"));
            resources.Add("SynoviaColorAccentDark", Color.FromHex("#B94404"));
            resources.Add("SynoviaColorError", Color.FromHex("#FF0000"));
            resources.Add("SynoviaColorPrimary", Color.FromHex("#000000"));
            resources.Add("SynoviaColorPrimaryDark", Color.FromHex("#000000"));
            resources.Add("SynoviaColorPrimaryLighter1", Color.FromHex("#262626"));
            resources.Add("SynoviaColorPrimaryLighter2", Color.FromHex("#3D3D3D"));
            resources.Add("SynoviaColorPrimaryLighter3", Color.FromHex("#666666"));
            resources.Add("SynoviaTextColorPrimary", Color.FromHex("#FFFFFF"));
            resources.Add("SynoviaTextColorSubheader", Color.FromHex("#C0C0C0"));
            resources.Add("SynoviaTextColorError", Color.FromHex("#FF0000"));
            resources.Add("SynoviaTextColorWarning", Color.FromHex("#F4D142"));
            resources.Add("SynoviaTextColorPlaceholder", Color.FromHex("#C0C0C0"));
            resources.Add("SynoviaTextColorUpdate", Color.FromHex("#00AA00"));
            resources.Add("SynoviaTextColorUpdateDowngrading", Color.FromHex("#F4D142"));
            resources.Add("SwUpdateProgressBarColor", Color.FromHex("#00CC00"));
            resources.Add("InfoSymbolColor", Color.FromHex("#00CC00"));
            resources.Add("GradientStartColor", Color.FromHex("#1D1D1D"));
            resources.Add("GradientEndColor", Color.FromHex("#3F3F3F"));

            var contentPageStyle = new Style(typeof(ContentPage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorPrimary"] }
                }
            };
            resources.Add("ContentPageStyle", contentPageStyle);

            var masterPageStyle = new Style(typeof(ContentPage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorPrimaryLighter1"] }
                }
            };
            resources.Add("MasterPageStyle", masterPageStyle);

            var buttonBaseStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.BorderRadiusProperty, Value = 4 },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d },
                    new Setter { Property = Button.FontSizeProperty, Value = 16d },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.TextColorProperty, Value = resources["SynoviaTextColorPrimary"] }
                }
            };
            resources.Add("ButtonBaseStyle", buttonBaseStyle);

            var normalButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorPrimaryLighter2"] }
                }
            };
            resources.Add("NormalButtonStyle", normalButtonStyle);

            var inactiveButtonStyle = new Style(typeof(Button))
            {
                BasedOn = normalButtonStyle,
                Setters =
                {
                    new Setter { Property = Button.TextColorProperty, Value = resources["SynoviaTextColorSubheader"] }
                }
            };
            resources.Add("InactiveButtonStyle", inactiveButtonStyle);

            var disabledAccentTrigger = new Trigger(typeof(Button))
            {
                Property = VisualElement.IsEnabledProperty,
                Value = false,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorAccentDark"] }
                }
            };
            var accentButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Triggers = { disabledAccentTrigger },
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorAccent"] }
                }
            };
            resources.Add("AccentButtonStyle", accentButtonStyle);

            var successButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["InfoSymbolColor"] }
                }
            };
            resources.Add("SuccessButtonStyle", successButtonStyle);

            var inactiveAccentButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorAccentDark"] },
                    new Setter { Property = Button.TextColorProperty, Value = resources["SynoviaColorPrimaryLighter2"] }
                }
            };
            resources.Add("InactiveAccentButtonStyle", inactiveAccentButtonStyle);

            var containerButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = resources["SynoviaColorPrimaryLighter1"] },
                    new Setter { Property = Button.BorderColorProperty, Value = resources["SynoviaColorAccent"] },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1d }
                }
            };
            resources.Add("ContainerButtonStyle", containerButtonStyle);

            var anchorButtonStyle = new Style(typeof(Button))
            {
                BasedOn = buttonBaseStyle,
                Setters =
                {
                    new Setter { Property = Button.TextColorProperty, Value = resources["SynoviaColorAccent"] },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0d, 0d, 0d, 0d) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d }
                }
            };
            resources.Add("AnchorButtonStyle", anchorButtonStyle);

            var subheaderTextStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorSubheader"] },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };
            resources.Add("SubheaderTextStyle", subheaderTextStyle);

            var entryStyle = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.FontSizeProperty, Value = 14d },
                    new Setter { Property = Entry.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = resources["SynoviaTextColorPlaceholder"] },
                    new Setter { Property = Entry.TextColorProperty, Value = resources["SynoviaTextColorPrimary"] }
                }
            };
            resources.Add("EntryStyle", entryStyle);

            var errorSubheaderTextStyle = new Style(typeof(Label))
            {
                BasedOn = subheaderTextStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorError"] }
                }
            };
            resources.Add("ErrorSubheaderTextStyle", errorSubheaderTextStyle);

            var headerTextStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 20d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorPrimary"] },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start }
                }
            };
            resources.Add("HeaderTextStyle", headerTextStyle);

            var symbolStyle = new Style(typeof(Controls.SynoviaSymbol))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 32d },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorSubheader"] }
                }
            };
            resources.Add("SynoviaSymbolStyle", symbolStyle);

            resources.Add(new Style(typeof(Controls.SynoviaSymbol)) { BasedOn = symbolStyle });

            var errorSymbolStyle = new Style(typeof(Controls.SynoviaSymbol))
            {
                BasedOn = symbolStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorError"] }
                }
            };
            resources.Add("ErrorSymbolStyle", errorSymbolStyle);

            var infoSymbolStyle = new Style(typeof(Controls.SynoviaSymbol))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = resources["InfoSymbolColor"] },
                    new Setter { Property = Label.FontSizeProperty, Value = 60d }
                }
            };
            resources.Add("InfoSymbolStyle", infoSymbolStyle);

            var deviceInfoTextStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorSubheader"] }
                }
            };
            resources.Add("DeviceInfoTextStyle", deviceInfoTextStyle);

            var masterPageSymbolStyle = new Style(typeof(Controls.SynoviaSymbol))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 70d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 70d },
                    new Setter { Property = Label.FontSizeProperty, Value = 40d },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaColorAccent"] }
                }
            };
            resources.Add("MasterPageSymbolStyle", masterPageSymbolStyle);

            var masterPageTitleStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d },
                    new Setter { Property = Label.FontSizeProperty, Value = 22d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorPrimary"] }
                }
            };
            resources.Add("MasterPageTitleStyle", masterPageTitleStyle);

            DateTimeToLocalizedTimeConverter = new Converters.DateTimeToLocalizedTimeConverter();
            DateTimeToLocalizedDateConverter = new Converters.DateTimeToLocalizedDateConverter();
            DateTimeToLocalizedStringConverter = new Converters.DateTimeToLocalizedStringConverter();

            resources.Add("ToUpperConverter", new Converters.ToUpperConverter());
            resources.Add("SignalStrengthToSymbolConverter", new Converters.SignalStrengthToSymbolConverter());
            resources.Add("DateTimeToLocalizedTimeConverter", DateTimeToLocalizedTimeConverter);
            resources.Add("DateTimeToLocalizedDateConverter", DateTimeToLocalizedDateConverter);
            resources.Add("DateTimeToLocalizedStringConverter", DateTimeToLocalizedStringConverter);
            resources.Add("NegateBooleanConverter", new Converters.NegateBooleanConverter());
            resources.Add("StringToVisibilityConverter", new Converters.StringToVisibilityConverter());
            resources.Add("FeatureInstallationStateToColorConverter", new Converters.FeatureInstallationStateToColorConverter());

            var symbolHeaderTemplate = CreateSymbolTextTemplate();
            resources.Add("SymbolHeaderTemplate", symbolHeaderTemplate);

            var symbolHeaderStyle = new Style(typeof(Controls.SymbolHeader))
            {
                Setters =
                {
                    new Setter { Property = TemplatedView.ControlTemplateProperty, Value = symbolHeaderTemplate }
                }
            };
            resources.Add("SymbolHeaderStyle", symbolHeaderStyle);

            var symbolSubheaderStyle = new Style(typeof(Controls.SymbolHeader))
            {
                BasedOn = symbolHeaderStyle,
                Setters =
                {
                    new Setter { Property = Controls.SymbolHeader.TextStyleProperty, Value = subheaderTextStyle }
                }
            };
            resources.Add("SymbolSubheaderStyle", symbolSubheaderStyle);

            var symbolButtonTemplate = new ControlTemplate(new SymbolButtonTemplate().LoadDataTemplate);
            resources.Add("SymbolButtonTemplate", symbolButtonTemplate);

            resources.Add(new Style(typeof(Controls.SymbolButton))
            {
                Setters =
                {
                    new Setter { Property = TemplatedView.ControlTemplateProperty, Value = symbolButtonTemplate }
                }
            });

            var descriptionTextStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorPrimary"] }
                }
            };
            resources.Add("DescriptionTextStyle", descriptionTextStyle);

            var inactiveDescriptionTextStyle = new Style(typeof(Label))
            {
                BasedOn = descriptionTextStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = resources["SynoviaTextColorSubheader"] }
                }
            };
            resources.Add("InactiveDescriptionTextStyle", inactiveDescriptionTextStyle);

            resources.Add("SelectableFeatureTemplate", new DataTemplate(CreateSelectableFeatureCell));
        }
    }
}
