/*
 * Keeps cloud reports on disk as one UTF-8 text file per serial number, in a CloudReports folder
 * under the internal storage's files directory. Saving writes the file named by the serial number
 * and removing deletes it. Reading returns every file in the folder as a map from file name to
 * text. One lock serializes all disk access, and read, save and remove failures are logged as
 * warnings instead of being thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Logging;

namespace Synovia.Core.Storage
{
    public class CloudReportStorage : ICloudReportStorage
    {
        private static readonly ILog Log = LogManager.GetLogger<CloudReportStorage>();
        private readonly IInternalStorage internalStorage;

        public CloudReportStorage(IInternalStorage internalStorage)
        {
            this.internalStorage = internalStorage;
            // The folder is created here so later listing calls find it; CreateDirectory does
            // nothing when it already exists.
            Directory.CreateDirectory(CloudReportPath);
        }

        /// <summary>
        /// Rebuilt from FilesDir on every access, so it follows whatever the internal storage
        /// reports at that moment.
        /// </summary>
        private string CloudReportPath => $"{internalStorage.FilesDir}/CloudReports";

        private readonly object storageLock = new object();

        public bool ReportsAvailable
        {
            get
            {
                lock (storageLock)
                {
                    // Any file in the folder counts, whether or not SaveCloudReport wrote it.
                    return Directory.GetFiles(CloudReportPath).Any();
                }
            }
        }

        public IDictionary<string, string> CloudReports
        {
            get
            {
                var reports = new Dictionary<string, string>();

                Log.Debug("Reading cloud reports from disk");

                try
                {
                    lock (storageLock)
                    {
                        var files = Directory.GetFiles(CloudReportPath);

                        foreach (var file in files)
                        {
                            var report = File.ReadAllText(file, Encoding.UTF8);
                            // The file name is the key, so it matches the serial number given to
                            // SaveCloudReport; names in one folder are unique, so Add cannot see a
                            // duplicate key.
                            var serialNumber = Path.GetFileName(file);

                            reports.Add(serialNumber, report);
                            Log.Debug("Found report: " + serialNumber);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // A failure partway through still returns the reports read before it.
                    Log.Warn("Failed to get cloud reports: " + e.Message);
                }
                return reports;
            }
        }

        public void SaveCloudReport(string serialNumber, string report)
        {
            Log.Debug("Saving cloud report: " + serialNumber);

            try
            {
                lock (storageLock)
                {
                    // Overwrites any earlier report for the same serial number, so each serial
                    // number has at most one report.
                    File.WriteAllText(GetFileName(serialNumber), report, Encoding.UTF8);
                }
            }
            catch (System.Exception e)
            {
                Log.Warn("Failed to write cloud report to disk: " + e.Message);
            }
        }

        public void RemoveCloudReport(string serialNumber)
        {
            Log.Debug("Deleting cloud report: " + serialNumber);

            try
            {
                lock (storageLock)
                {
                    // File.Delete does not throw when the file is absent, so removing an unknown
                    // serial number only logs the debug line.
                    File.Delete(GetFileName(serialNumber));
                }
            }
            catch (System.Exception e)
            {
                Log.Warn("Failed to delete cloud report from disk: " + e.Message);
            }
        }

        string GetFileName(string serialNumber)
        {
            // The serial number is the file name as given; "A123" becomes
            // "<FilesDir>/CloudReports/A123".
            return Path.Combine(CloudReportPath, serialNumber);
        }
    }
}
