/*
 * Supplies the application's version name as a single string.
 */
namespace Synovia.Core.Reporting
{
    public interface IApplicationInfo
    {
        string VersionName { get; }
    }
}
