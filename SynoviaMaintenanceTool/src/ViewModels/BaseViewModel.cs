using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// Base of the view models that tell their pages about changed properties.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
