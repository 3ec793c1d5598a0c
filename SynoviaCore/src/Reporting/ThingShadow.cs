/*
 * Captures a snapshot of device and application details for reporting. The constructor copies the
 * screen, language, hardware and OS values from IMobileDeviceInfo and the version name from
 * IApplicationInfo into state.reported. Values are read once, so later changes on the sources
 * don't show here.
 */
using Common.Logging;
using Synovia.Core.MobileDeviceInfo;
using Newtonsoft.Json;

namespace Synovia.Core.Reporting
{
	internal class ThingShadow
	{
		public struct Reported
		{
			public double? screenSizeInches;
			public int? screenWidthPixels;
			public int? screenHeightPixels;
			public string language;
			public string manufacturer;
			public string model;
			public string os;
			public string osVersion;
			public string maintenanceToolVersion;

		}

		public struct State
		{
			public Reported reported;

		}


		public State state;

		public ThingShadow(IMobileDeviceInfo mobileDeviceInfo, IApplicationInfo applicationInfo)
		{
			// Assigning through state.reported works because state is a field; if it were a
			// property returning the struct, these member assignments would not compile.
			state.reported.screenSizeInches = mobileDeviceInfo.ScreenSizeInches;
			state.reported.screenHeightPixels = mobileDeviceInfo.ScreenHeightPixels;
			state.reported.screenWidthPixels = mobileDeviceInfo.ScreenWidthPixels;
			state.reported.language = mobileDeviceInfo.Language;
			state.reported.manufacturer = mobileDeviceInfo.Manufacturer;
			state.reported.model = mobileDeviceInfo.Model;
			state.reported.os = mobileDeviceInfo.Os;
			state.reported.osVersion = mobileDeviceInfo.OsVersion;
			state.reported.maintenanceToolVersion = applicationInfo.VersionName;
		}
	}
}
