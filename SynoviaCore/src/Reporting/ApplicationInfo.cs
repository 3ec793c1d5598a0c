/*
 * VersionName asks the package manager for this app's own package info on every read, with no
 * flags.
 */
namespace Synovia.Core.Reporting
{
    /// <summary>
    /// The installed app's version, from the package manager.
    /// </summary>
    public class ApplicationInfo : IApplicationInfo
    {
        private readonly IContextProvider contextProvider;

        public ApplicationInfo(IContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public string VersionName => contextProvider.Context.PackageManager
            .GetPackageInfo(contextProvider.Context.PackageName, 0).VersionName;
    }
}
