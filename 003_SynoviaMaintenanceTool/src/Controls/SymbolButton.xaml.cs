using System;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Controls
{
    public partial class SymbolButton : ContentView, IViewFor<IWeldingSystemViewModel>
    {
        public const string ButtonPressedVisualState = "Pressed";
        public const string ButtonUnpressedVisualState = "Unpressed";

        public static bool IsWithinSoftButtonLimit { get; set; }

        public IWeldingSystemViewModel ViewModel
        {
            get { return (IWeldingSystemViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (IWeldingSystemViewModel)value; }
        }
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(IWeldingSystemViewModel),
                typeof(ProfileSelectionRow), null, BindingMode.OneWay);

        public static readonly BindableProperty ButtonNameProperty =
            BindableProperty.Create<SymbolButton, string>(x => x.ButtonName, string.Empty);
        public string ButtonName
        {
            get { return (string)GetValue(ButtonNameProperty); }
            set { SetValue(ButtonNameProperty, value); }
        }

        public static readonly BindableProperty InitCommandProperty =
            BindableProperty.Create<SymbolButton, ICommand>(x => x.InitCommand, null);
        public ICommand InitCommand
        {
            get { return (ICommand)GetValue(InitCommandProperty); }
            set { SetValue(InitCommandProperty, value); }
        }

        public SymbolButton()
        {
#if __ANDROID__
            IsWithinSoftButtonLimit = DependencyService.Get<IDeviceMetrics>().IsWithinSoftButtonLimit();
#endif
            InitializeComponent();
            _button.AddButtonStates(ButtonPressedVisualState, ButtonUnpressedVisualState);

            FeatureToSymbolConverter convert = new FeatureToSymbolConverter();

            _button.Command = InitCommand;
            _button.SetBinding(Button.TextProperty, new Binding { Path = "IsSelected", Converter = convert, ConverterParameter = ButtonName });
        }
    }
}
