/*
 * Keeps the rights as three boolean settings; each Check method reads one and gets false when it
 * is absent.
 */
using Synovia.Core.Storage;

namespace Synovia.Core.Login
{
    /// <summary>
    /// The signed-in user's usage, admin and guest rights, kept in the settings.
    /// </summary>
    public class LoginUtility : ILoginUtility
    {
        private readonly ISettingsStorage settingsStorage;

        public LoginUtility(ISettingsStorage settingsStorage)
        {
            this.settingsStorage = settingsStorage;
        }

        public bool CheckUsagePrivileges() => settingsStorage.GetValue(SettingsKey.User, false);

        public bool CheckAdminPrivileges() => settingsStorage.GetValue(SettingsKey.Admin, false);

        public bool CheckGuestPrivileges() => settingsStorage.GetValue(SettingsKey.Guest, false);

        public void SaveUsagePrivileges(bool admin = false, bool guest = false)
        {
            // Saving always grants usage. For example, SaveUsagePrivileges() stores User true,
            // Admin false and Guest false.
            settingsStorage.SetValue(SettingsKey.User, true);
            settingsStorage.SetValue(SettingsKey.Admin, admin);
            settingsStorage.SetValue(SettingsKey.Guest, guest);
        }

        public void RemoveUsagePrivileges()
        {
            // Removing the keys rather than storing false sends every check back to its false
            // default.
            settingsStorage.RemoveValue(SettingsKey.User);
            settingsStorage.RemoveValue(SettingsKey.Admin);
            settingsStorage.RemoveValue(SettingsKey.Guest);
        }
    }
}
