/*
 * Checks, saves and removes usage privileges. If SaveUsagePrivileges is called without arguments,
 * both admin and guest default to false.
 */
namespace Synovia.Core.Login
{
    public interface ILoginUtility
    {
        bool CheckUsagePrivileges();
        bool CheckAdminPrivileges();
        bool CheckGuestPrivileges();
        void SaveUsagePrivileges(bool admin = false, bool guest = false);
        void RemoveUsagePrivileges();
    }
}
