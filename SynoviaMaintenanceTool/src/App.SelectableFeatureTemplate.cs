/*
 * Builds one list row for a selectable feature. The row is a five-column grid whose parts bind by
 * property name to the row's item (IsInstallable, InfoAvailable, IsSelected, IsInstalled, Name,
 * Description, LicenseCount, InfoCommand). Each part restyles itself through data triggers instead
 * of code. Colors, glyphs, a text style and a converter are read from App.Resources while each
 * element is built, so those keys must already exist when the method runs. In every grid, later
 * children draw over earlier ones, so the backgrounds come first and the status, text, license and
 * info parts sit on top.
 */
using Synovia.MaintenanceTool.Controls;
using Synovia.MaintenanceTool.Controls.ShapeView;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool
{
	public partial class App : Application
	{
		/// <summary>
		/// Returns a new ViewCell on every call, so each row gets its own element tree. Column
		/// widths are 50, star, Auto, 5 and 50. If the Auto column takes the 40 that licenseGrid
		/// requests, a 400-wide row leaves 400 - 50 - 40 - 5 - 50 = 255 for the text column.
		/// </summary>
		private ViewCell CreateSelectableFeatureCell()
		{
			// Accent background behind columns 0 to 3 (status, text, license and the 5-wide gap).
			// It switches to PrimaryLighter2 when IsInstallable matches "False", which dims the
			// whole row.
			var installableBackground = new ShapeView
			{
				ShapeType = ShapeType.Box,
				Color = (Color)Resources["SynoviaColorAccent"],
				CornerRadius = 3,
				Triggers =
				{
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = ShapeView.ColorProperty,
								Value = Resources["SynoviaColorPrimaryLighter2"]
							}
						}
					}
				}
			};
			Grid.SetColumn(installableBackground, 0);
			Grid.SetColumnSpan(installableBackground, 4);

			// Second background over columns 3 and 4. It is added after installableBackground, so
			// it wins in column 3 where the two overlap, and it follows InfoAvailable instead of
			// IsInstallable.
			var infoAvailableBackground = new ShapeView
			{
				ShapeType = ShapeType.Box,
				Color = (Color)Resources["SynoviaColorAccent"],
				CornerRadius = 3,
				Triggers =
				{
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("InfoAvailable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = ShapeView.ColorProperty,
								Value = Resources["SynoviaColorPrimaryLighter2"]
							}
						}
					}
				}
			};
			Grid.SetColumn(infoAvailableBackground, 3);
			Grid.SetColumnSpan(infoAvailableBackground, 2);

			// A 35x35 square with a white border. Its three triggers act independently: selection
			// fills it white, an installed feature hides it, and a non-installable feature dims
			// only its border.
			var selectionBox = new ShapeView
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				HeightRequest = 35,
				WidthRequest = 35,
				ShapeType = ShapeType.Box,
				BorderColor = Color.White,
				BorderWidth = 2,
				CornerRadius = 3,
				Triggers =
				{
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("IsSelected"),
						Value = "True",
						Setters =
						{
							new Setter
							{
								Property = ShapeView.ColorProperty,
								Value = Color.White
							}
						}
					},
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("IsInstalled"),
						Value = "True",
						Setters =
						{
							new Setter
							{
								Property = VisualElement.IsVisibleProperty,
								Value = false
							}
						}
					},
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = ShapeView.BorderColorProperty,
								Value = Resources["SynoviaTextColorSubheader"]
							}
						}
					}
				}
			};

			var readySymbol = new SynoviaSymbol
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = (string)Resources["ReadySymbol"],
				TextColor = (Color)Resources["SynoviaColorAccent"],
				FontSize = 50
			};
			// The ready glyph shares the status cell with selectionBox and shows only while
			// IsSelected is true.
			readySymbol.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

			var installSymbol = new SynoviaSymbol
			{
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = (string)Resources["InstallSymbol"],
				TextColor = (Color)Resources["SynoviaTextColorSubheader"],
				FontSize = 50
			};
			// The install glyph shows only while IsInstalled is true, which is the same state that
			// hides selectionBox.
			installSymbol.SetBinding(VisualElement.IsVisibleProperty, "IsInstalled");

			// No row or column definitions are given, so the box and both glyphs stack in one
			// cell, with later children drawn over earlier ones.
			var statusGrid = new Grid
			{
				Children =
				{
					selectionBox,
					readySymbol,
					installSymbol
				}
			};
			Grid.SetColumn(statusGrid, 0);

			// TailTruncation keeps a long name on one line inside the star column rather than
			// letting it grow past the 50-high row.
			var nameLabel = new Label
			{
				TextColor = (Color)Resources["SynoviaTextColorPrimary"],
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Start,
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = Label.TextColorProperty,
								Value = Resources["SynoviaTextColorSubheader"]
							}
						}
					}
				}
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");

			var descriptionLabel = new Label
			{
				Style = (Style)Resources["DescriptionTextStyle"],
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Start,
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = Label.TextColorProperty,
								Value = Resources["SynoviaTextColorSubheader"]
							}
						}
					}
				}
			};
			descriptionLabel.SetBinding(Label.TextProperty, "Description");
			// Visibility comes from Description passed through the StringToVisibilityConverter
			// resource, so that converter decides whether the description line appears under the
			// name.
			descriptionLabel.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("Description",
				converter: (IValueConverter)Resources["StringToVisibilityConverter"]));

			var descriptionStackLayout = new StackLayout
			{
				Spacing = 3,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Triggers =
				{
					new DataTrigger(typeof(StackLayout))
					{
						// Without info, the text stack spans columns 1 to 4 and takes over the gap
						// and info columns. licenseGrid is added later, so it still draws above
						// the text in column 2.
						Binding = new Binding("InfoAvailable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = Grid.ColumnSpanProperty,
								Value = 4
							}
						}
					}
				},
				Children =
				{
					nameLabel,
					descriptionLabel
				}
			};
			Grid.SetColumn(descriptionStackLayout, 1);

			// The badge color is given as 0–255 RGB components divided by 255, because Color takes
			// values from 0 to 1. For example, 233 / 255 ≈ 0.914.
			var licenseBadge = new ShapeView
			{
				ShapeType = ShapeType.Circle,
				HeightRequest = 30,
				WidthRequest = 30,
				Color = new Color(233.0 / 255.0, 176.0 / 255.0, 137.0 / 255.0),
				Triggers =
				{
					new DataTrigger(typeof(ShapeView))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = ShapeView.ColorProperty,
								Value = Resources["SynoviaTextColorSubheader"]
							}
						}
					}
				}
			};

			var licenseCountLabel = new Label
			{
				TextColor = (Color)Resources["SynoviaColorAccent"],
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						Binding = new Binding("IsInstallable"),
						Value = "False",
						Setters =
						{
							new Setter
							{
								Property = Label.TextColorProperty,
								Value = Resources["SynoviaColorPrimaryLighter2"]
							}
						}
					}
				}
			};
			licenseCountLabel.SetBinding(Label.TextProperty, "LicenseCount");

			var licenseGrid = new Grid
			{
				WidthRequest = 40,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Triggers =
				{
					new DataTrigger(typeof(Grid))
					{
						// Hides the whole badge, circle and number together, when LicenseCount
						// matches "0".
						Binding = new Binding("LicenseCount"),
						Value = "0",
						Setters =
						{
							new Setter
							{
								Property = VisualElement.IsVisibleProperty,
								Value = false
							}
						}
					}
				},
				Children =
				{
					licenseBadge,
					licenseCountLabel
				}
			};
			Grid.SetColumn(licenseGrid, 2);

			// A 5-wide SynoviaColorPrimary strip in column 3, drawn over infoAvailableBackground,
			// that separates the text area from the info button. When InfoAvailable is false it is
			// hidden and the backgrounds beneath show through.
			var infoBackground = new ShapeView
			{
				ShapeType = ShapeType.Box,
				Color = (Color)Resources["SynoviaColorPrimary"],
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			infoBackground.SetBinding(VisualElement.IsVisibleProperty, "InfoAvailable");
			Grid.SetColumn(infoBackground, 3);

			var infoSymbol = new SynoviaSymbol
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = (string)Resources["InfoSymbol"],
				TextColor = (Color)Resources["SynoviaTextColorPrimary"],
				FontSize = 50
			};
			infoSymbol.SetBinding(VisualElement.IsVisibleProperty, "InfoAvailable");

			var infoTap = new TapGestureRecognizer();
			// The command comes from the item's InfoCommand, so tapping the info grid runs it with
			// no handler in this class.
			infoTap.SetBinding(TapGestureRecognizer.CommandProperty, "InfoCommand");

			var infoGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				GestureRecognizers =
				{
					infoTap
				},
				Children =
				{
					infoSymbol
				}
			};
			// Column 4 is the fixed 50-wide info area at the right edge.
			Grid.SetColumn(infoGrid, 4);

			// Bottom padding of 5 leaves 45 of the requested 50 height for content, so a strip
			// under each row stays uncovered by the backgrounds. Zero row and column spacing lets
			// adjacent backgrounds meet edge to edge.
			var mainGrid = new Grid
			{
				Padding = new Thickness(0, 0, 0, 5),
				HeightRequest = 50,
				RowSpacing = 0,
				ColumnSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(50) },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = new GridLength(5) },
					new ColumnDefinition { Width = new GridLength(50) }
				},
				Children =
				{
					installableBackground,
					infoAvailableBackground,
					statusGrid,
					descriptionStackLayout,
					licenseGrid,
					infoBackground,
					infoGrid
				}
			};

			// The grid becomes the cell's View, so the BindingContext set on the cell flows down
			// to every binding created above.
			return new ViewCell
			{
				View = mainGrid
			};
		}
	}
}
