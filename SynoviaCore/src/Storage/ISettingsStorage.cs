/*
 * Key-value settings store addressed by SettingsKey that holds string or bool values. Each getter
 * takes a default value of the same type.
 */
namespace Synovia.Core.Storage
{
    public interface ISettingsStorage
    {
        void SetValue(SettingsKey key, string value);
        void SetValue(SettingsKey key, bool value);
        string GetValue(SettingsKey key, string defaultValue);
        bool GetValue(SettingsKey key, bool defaultValue);
        void RemoveValue(SettingsKey key);
    }
}
