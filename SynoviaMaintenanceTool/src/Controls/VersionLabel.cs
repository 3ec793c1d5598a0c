/*
 * Code-behind for a Xamarin.Forms StackLayout whose constructor loads its generated component
 * layout.
 */
namespace Synovia.MaintenanceTool.Controls {
    
    
    public partial class VersionLabel : global::Xamarin.Forms.StackLayout {
        
        public VersionLabel() {
            this.InitializeComponent();
        }
    }
}
