/*
 * Holds the license file, package file, release note file and license count for a package, set
 * once in the constructor and read-only afterwards.
 */
using Newtonsoft.Json.Linq;

namespace Synovia.Core.Storage
{
	public class Package
	{
		public string LicenseFile { get; }

		public string PackageFile { get; }

		public string ReleaseNoteFile { get; }

		public int LicenseCount { get; }

		public Package(string licenseFile, string packageFile, int licenseCount, string releaseNoteFile)
		{
			LicenseFile = licenseFile;
			PackageFile = packageFile;
			LicenseCount = licenseCount;
			ReleaseNoteFile = releaseNoteFile;
		}
	}
}
