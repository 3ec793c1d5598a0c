/*
 * Turns raw license bytes into either a firmware install license view or a feature install license
 * view.
 */
namespace Synovia.Core.LicenseData
{
    public interface ILicenseDataParser 
    {
        IFirmwareInstallLicense ParseFirmwareInstallLicense(byte[] licenseData);
        IFeatureInstallLicense ParseFeatureInstallLicense(byte[] licenseData);
    }
}
