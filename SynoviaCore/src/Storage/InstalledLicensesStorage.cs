/*
 * Keeps the set of installed licence Guids in memory and on disk. The constructor reads the JSON
 * file once, and later lookups use only the in-memory set. Each newly added Guid rewrites the
 * whole file while the set's lock is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Synovia.Core.Storage
{
    /// <summary>
    /// The installed licences' Guids, kept as a JSON list in the app's files folder.
    /// </summary>
    public class InstalledLicensesStorage : IInstalledLicensesStorage
    {
        private readonly string filePath;
        private readonly HashSet<Guid> installed;

        public InstalledLicensesStorage(IInternalStorage internalStorage)
        {
            filePath = Path.Combine(internalStorage.FilesDir, "installed-licenses.json");
            installed = File.Exists(filePath)
                ? JsonConvert.DeserializeObject<HashSet<Guid>>(File.ReadAllText(filePath))
                : new HashSet<Guid>();
        }

        public void MarkLicenseInstalled(Guid guid)
        {
            lock (installed)
            {
                // HashSet.Add returns false for a Guid already present, so marking the same
                // licence again leaves the file untouched.
                if (installed.Add(guid))
                {
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(installed));
                }
            }
        }

        public bool IsLicenseInstalled(Guid guid)
        {
            lock (installed)
            {
                return installed.Contains(guid);
            }
        }
    }
}
