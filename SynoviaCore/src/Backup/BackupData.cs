using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The app's view models and the core's backup classes both name this namespace.
namespace Synovia.MaintenanceTool.ViewModels
{
    /// <summary>
    /// A machine backup as the machine sends it. Members other than "meta" are kept as they came,
    /// so a restore sends the whole backup back.
    /// </summary>
    public class BackupData
    {
        public BackupMeta meta { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Settings { get; set; } = new Dictionary<string, JToken>();

        /// <summary>
        /// The backup's description: when and from which machine it was taken.
        /// </summary>
        public class BackupMeta
        {
            public DateTime date { get; set; }

            public string machine { get; set; }

            public string frameSerialNumber { get; set; }

            public List<BackupDevice> devices { get; set; } = new List<BackupDevice>();

            [JsonExtensionData]
            public IDictionary<string, JToken> Other { get; set; } = new Dictionary<string, JToken>();
        }

        public class BackupDevice
        {
            public string id { get; set; }

            [JsonExtensionData]
            public IDictionary<string, JToken> Other { get; set; } = new Dictionary<string, JToken>();
        }
    }
}
