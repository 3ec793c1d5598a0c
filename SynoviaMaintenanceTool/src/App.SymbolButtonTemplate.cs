/*
 * Builds in code the visual tree for a templated symbol button: a full-width custom button
 * underneath a grid that holds an optional symbol, a title with an optional description, and an
 * optional count badge. Most values come through TemplateBinding from the templated parent. The
 * symbol and title instead read colour and font values from the button itself, through their
 * BindingContext. The converter and colour keys are read from Application.Current.Resources, so
 * they must be registered before this template is loaded.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool
{
    public partial class App : Application, IContainerResolver
    {
        private sealed partial class SymbolButtonTemplate
        {
            internal object LoadDataTemplate()
            {
                // The resource lookups below index and cast directly, so a missing key or a value
                // of the wrong type fails while the template is being built.
                ResourceDictionary resources = Application.Current.Resources;

                var button = new Controls.CustomButton
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The style is bound from ButtonStyle, so the button's TextColor, FontSize and
                // FontAttributes are whatever that style gives. The title label later copies those
                // values.
                button.SetBinding(VisualElement.StyleProperty, new TemplateBinding("ButtonStyle"));
                button.SetBinding(Button.CommandProperty, new TemplateBinding("Command"));
                button.SetBinding(Controls.CustomButton.IsClickableProperty, new TemplateBinding("IsClickable"));

                // This grid is drawn on top of the button. InputTransparent lets taps pass through
                // to the button underneath, so its Command still fires.
                var contentGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(5, 0),
                    InputTransparent = true,
                    Triggers = {
                        new DataTrigger(typeof(Grid))
                        {
                            // When AlignLeft matches "True", the grid fills the width instead of
                            // centring, so its content starts at the left edge. Of the three
                            // columns, the first and last are Auto and the middle one is Star, so
                            // the text column takes whatever width the symbol and the badge leave.
                            Binding = new TemplateBinding("AlignLeft"),
                            Value = "True",
                            Setters = {
                                new Setter
                                {
                                    Property = View.HorizontalOptionsProperty,
                                    Value = LayoutOptions.FillAndExpand
                                }
                            }
                        }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                // Setting BindingContext to the button lets the plain Binding("TextColor") below
                // follow the button's own text colour instead of a template property.
                var symbol = new Controls.SynoviaSymbol
                {
                    BindingContext = button,
                    FontSize = 32,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(symbol, 0);
                // One template property, Symbol, drives both the text and the visibility, through
                // the StringToVisibilityConverter resource.
                symbol.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("Symbol", converter: (IValueConverter)resources["StringToVisibilityConverter"]));
                symbol.SetBinding(Label.TextProperty, new TemplateBinding("Symbol"));
                symbol.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                contentGrid.Children.Add(symbol);

                var textStack = new StackLayout
                {
                    Spacing = 3,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(textStack, 1);

                var titleLabel = new Label
                {
                    BindingContext = button,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                titleLabel.SetBinding(Label.TextProperty, new TemplateBinding("Text"));
                // These three plain bindings mirror the button's colour, size and font attributes,
                // so the title looks like ordinary button text. Tail truncation keeps a long title
                // to the width of the Star column.
                titleLabel.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                titleLabel.SetBinding(Label.FontSizeProperty, new Binding("FontSize"));
                titleLabel.SetBinding(Label.FontAttributesProperty, new Binding("FontAttributes"));
                textStack.Children.Add(titleLabel);

                // No BindingContext is set here, so this label's look comes only from the
                // DescriptionStyle template binding.
                var descriptionLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                descriptionLabel.SetBinding(Label.TextProperty, new TemplateBinding("Description"));
                descriptionLabel.SetBinding(VisualElement.StyleProperty, new TemplateBinding("DescriptionStyle"));
                // Visibility comes from the Description string through the same converter as the
                // symbol.
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("Description", converter: (IValueConverter)resources["StringToVisibilityConverter"]));
                textStack.Children.Add(descriptionLabel);

                contentGrid.Children.Add(textStack);

                // The badge starts hidden and appears only when the DisplayCount trigger matches
                // "True". WidthRequest 50 fixes the width of the Auto column it sits in.
                var countGrid = new Grid
                {
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 50,
                    Triggers = {
                        new DataTrigger(typeof(Grid))
                        {
                            Binding = new TemplateBinding("DisplayCount"),
                            Value = "True",
                            Setters = {
                                new Setter
                                {
                                    Property = VisualElement.IsVisibleProperty,
                                    Value = true
                                }
                            }
                        }
                    }
                };
                Grid.SetColumn(countGrid, 2);

                // The circle is added before the count label, so the label is drawn on top of it,
                // centred over the filled shape.
                countGrid.Children.Add(new Controls.ShapeView.ShapeView
                {
                    ShapeType = Controls.ShapeView.ShapeType.Circle,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = (Color)resources["SynoviaColorPrimaryLighter1"]
                });

                var countLabel = new Label
                {
                    TextColor = (Color)resources["SynoviaTextColorPrimary"],
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLabel.SetBinding(Label.TextProperty, new TemplateBinding("Count"));
                countGrid.Children.Add(countLabel);

                contentGrid.Children.Add(countGrid);

                // Both children sit in the default cell of this grid, so later children are drawn
                // over earlier ones. The button goes first and the content grid overlays it.
                return new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        button,
                        contentGrid
                    }
                };
            }
        }
    }
}
