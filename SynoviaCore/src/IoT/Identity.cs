/*
 * Gives the application a stable Guid. The value kept under SettingsKey.ApplicationGuid is
 * returned when it parses; when it is missing or does not parse, a new Guid is generated and
 * stored so later reads return it.
 */
using System;
using Synovia.Core.Storage;

namespace Synovia.Core.IoT
{
    /// <summary>
    /// The application's Guid, created and stored on first use.
    /// </summary>
    public class Identity : IIdentity
    {
        private readonly ISettingsStorage settingsStorage;
        private readonly object guidLock = new object();

        public Identity(ISettingsStorage settingsStorage)
        {
            this.settingsStorage = settingsStorage;
        }

        public Guid ApplicationGuid
        {
            get
            {
                // The lock stops two threads from each generating and storing a different Guid on
                // first use.
                lock (guidLock)
                {
                    if (!Guid.TryParse(settingsStorage.GetValue(SettingsKey.ApplicationGuid, null), out Guid guid))
                    {
                        guid = Guid.NewGuid();
                        settingsStorage.SetValue(SettingsKey.ApplicationGuid, guid.ToString());
                    }
                    return guid;
                }
            }
        }
    }
}
