/*
 * AbsoluteLayout control whose child views are declared in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Synovia.MaintenanceTool.Controls
{
    public partial class VersionWithProgress : AbsoluteLayout
    {
        public VersionWithProgress()
        {
            // Loads the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
