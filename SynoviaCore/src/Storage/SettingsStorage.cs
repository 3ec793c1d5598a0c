/*
 * Stores string and bool settings in one JSON object, loaded once from settings.json at
 * construction and written back in full after every set or remove. Each key is the enum's numeric
 * value as text, so a SettingsKey whose value is 3 is stored under "3": renaming a member keeps
 * its data, but renumbering it does not. One lock guards every read, write and save.
 */
using System.IO;
using Newtonsoft.Json.Linq;

namespace Synovia.Core.Storage
{
    /// <summary>
    /// Settings kept as a JSON object in the app's files folder, keyed by the SettingsKey number.
    /// </summary>
    public class SettingsStorage : ISettingsStorage
    {
        private readonly object settingsLock = new object();
        private readonly string filePath;
        private readonly JObject values;

        public SettingsStorage(IInternalStorage internalStorage)
        {
            filePath = Path.Combine(internalStorage.FilesDir, "settings.json");
            values = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }

        public void SetValue(SettingsKey key, string value)
        {
            Set(key, value);
        }

        public void SetValue(SettingsKey key, bool value)
        {
            Set(key, value);
        }

        public string GetValue(SettingsKey key, string defaultValue)
        {
            lock (settingsLock)
            {
                // A key that was never stored, or was removed, returns the caller's default.
                return values.TryGetValue(Name(key), out JToken value) ? (string) value : defaultValue;
            }
        }

        public bool GetValue(SettingsKey key, bool defaultValue)
        {
            lock (settingsLock)
            {
                // A string token such as "true" has type String, not Boolean, so it yields the
                // default rather than true.
                return values.TryGetValue(Name(key), out JToken value) && value.Type == JTokenType.Boolean ? (bool) value : defaultValue;
            }
        }

        public void RemoveValue(SettingsKey key)
        {
            lock (settingsLock)
            {
                values.Remove(Name(key));
                Save();
            }
        }

        private void Set(SettingsKey key, JToken value)
        {
            lock (settingsLock)
            {
                values[Name(key)] = value;
                Save();
            }
        }

        private static string Name(SettingsKey key)
        {
            return ((int) key).ToString();
        }

        private void Save()
        {
            // Rewrites the whole file from the in-memory object; both callers hold settingsLock
            // here, so the file matches the object at that moment.
            File.WriteAllText(filePath, values.ToString());
        }
    }
}
