/*
 * Keeps cloud report strings in a dictionary keyed by serial number. It also has an availability
 * flag and calls to save or remove a report for one serial number.
 */
using System.Collections.Generic;

namespace Synovia.Core.Storage
{
    public interface ICloudReportStorage
    {
        bool ReportsAvailable { get; }
        IDictionary<string, string> CloudReports { get; }

        void SaveCloudReport(string serialNumber, string report);
        void RemoveCloudReport(string serialNumber);
    }
}
