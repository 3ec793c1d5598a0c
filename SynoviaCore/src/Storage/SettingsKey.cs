/*
 * Names the keys that settings are stored under.
 */
namespace Synovia.Core.Storage
{
    public enum SettingsKey
    {
        DataStoreUrl,
        /// <summary>
        /// ApplicationGuid is pinned to 2, so 1 is unused and Language through ReportUrl take 3 to
        /// 10. Inserting a member before ReportUrl would shift all later values.
        /// </summary>
        ApplicationGuid = 2,
        Language,
        User,
        Admin,
        SavedDownload,
        RefreshToken,
        Guest,
        SignInUrl,
        ReportUrl
    }
}
