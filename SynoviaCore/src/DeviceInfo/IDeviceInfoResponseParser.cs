/*
 * Turns raw device info replies into device descriptions, reads the connection mode flag and
 * checks cloud report replies.
 */
using System.Collections.Generic;

namespace Synovia.Core.DeviceInfo
{
    public interface IDeviceInfoResponseParser
    {
        IEnumerable<IDeviceInfo> ParseDeviceInfos(string response);
        bool ParseConnectionMode(string response);
        void ValidateCloudReportResponse(string response);
    }
}
