using System.Windows.Input;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    /// <summary>
    /// A button with a symbol, text, description and count badge; the app's SymbolButtonTemplate
    /// draws it from these properties.
    /// </summary>
    public partial class SymbolButton : ContentView
    {
        public const string ButtonPressedVisualState = "Pressed";
        public const string ButtonUnpressedVisualState = "Unpressed";

        public static bool IsWithinSoftButtonLimit { get; set; }

        public static readonly BindableProperty ButtonNameProperty =
            BindableProperty.Create(nameof(ButtonName), typeof(string), typeof(SymbolButton), string.Empty);
        public string ButtonName
        {
            get { return (string)GetValue(ButtonNameProperty); }
            set { SetValue(ButtonNameProperty, value); }
        }

        public static readonly BindableProperty InitCommandProperty =
            BindableProperty.Create(nameof(InitCommand), typeof(ICommand), typeof(SymbolButton), null);
        public ICommand InitCommand
        {
            get { return (ICommand)GetValue(InitCommandProperty); }
            set { SetValue(InitCommandProperty, value); }
        }

        public static readonly BindableProperty TextProperty = Create<string>(nameof(Text), string.Empty);
        public static readonly BindableProperty SymbolProperty = Create<string>(nameof(Symbol), string.Empty);
        public static readonly BindableProperty DescriptionProperty = Create<string>(nameof(Description), string.Empty);
        public static readonly BindableProperty DescriptionStyleProperty = Create<Style>(nameof(DescriptionStyle), null);
        public static readonly BindableProperty ButtonStyleProperty = Create<Style>(nameof(ButtonStyle), null);
        public static readonly BindableProperty CommandProperty = Create<ICommand>(nameof(Command), null);
        public static readonly BindableProperty IsClickableProperty = Create(nameof(IsClickable), true);
        public static readonly BindableProperty AlignLeftProperty = Create(nameof(AlignLeft), false);
        public static readonly BindableProperty DisplayCountProperty = Create(nameof(DisplayCount), false);
        public static readonly BindableProperty CountProperty = Create(nameof(Count), 0);

        public string Text { get => (string) GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Symbol { get => (string) GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
        public string Description { get => (string) GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        public Style DescriptionStyle { get => (Style) GetValue(DescriptionStyleProperty); set => SetValue(DescriptionStyleProperty, value); }
        public Style ButtonStyle { get => (Style) GetValue(ButtonStyleProperty); set => SetValue(ButtonStyleProperty, value); }
        public ICommand Command { get => (ICommand) GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public bool IsClickable { get => (bool) GetValue(IsClickableProperty); set => SetValue(IsClickableProperty, value); }
        public bool AlignLeft { get => (bool) GetValue(AlignLeftProperty); set => SetValue(AlignLeftProperty, value); }
        public bool DisplayCount { get => (bool) GetValue(DisplayCountProperty); set => SetValue(DisplayCountProperty, value); }
        public int Count { get => (int) GetValue(CountProperty); set => SetValue(CountProperty, value); }

        public SymbolButton()
        {
#if __ANDROID__
            IsWithinSoftButtonLimit = DependencyService.Get<IDeviceMetrics>().IsWithinSoftButtonLimit();
#endif
        }

        private static BindableProperty Create<T>(string name, T defaultValue)
        {
            return BindableProperty.Create(name, typeof(T), typeof(SymbolButton), defaultValue);
        }
    }
}
