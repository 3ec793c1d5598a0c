using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    /// <summary>
    /// A button that can be made not clickable: then it takes no touches, which reach the view
    /// beneath it (a row's own gesture).
    /// </summary>
    public class CustomButton : Button
    {
        public static readonly BindableProperty IsClickableProperty =
            BindableProperty.Create(nameof(IsClickable), typeof(bool), typeof(CustomButton), true,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomButton) bindable).InputTransparent = !(bool) newValue);

        public bool IsClickable
        {
            get => (bool) GetValue(IsClickableProperty);
            set => SetValue(IsClickableProperty, value);
        }
    }
}
