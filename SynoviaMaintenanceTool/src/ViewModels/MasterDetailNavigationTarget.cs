/*
 * Lists the pages that master-detail navigation can target: settings, language and tools.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public enum MasterDetailNavigationTarget
    {
        SettingsPage,
        LanguagePage,
        ToolsPage
    }
}
