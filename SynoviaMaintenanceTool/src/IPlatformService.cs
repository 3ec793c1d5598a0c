/*
 * Contract for clearing the web view cache and for clearing cookies, as two separate calls.
 */
namespace Synovia.MaintenanceTool
{
    public interface IPlatformService
    {
        void ClearWebViewCache();
        void ClearCookies();
    }
}
