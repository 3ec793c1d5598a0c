// Stand-in for Akavache's persistent blob cache: the objects are kept as JSON in one file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Akavache
{
    public class JsonFileBlobCache : IBlobCache
    {
        private readonly object sync = new object();
        private readonly string filePath;
        private readonly JObject entries;

        public JsonFileBlobCache(string filePath)
        {
            this.filePath = filePath;
            entries = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }

        public IObservable<T> GetObject<T>(string key)
        {
            lock (sync)
            {
                if (!entries.TryGetValue(key, out JToken value))
                {
                    return Observable.Throw<T>(new KeyNotFoundException($"The key {key} is not in the cache"));
                }
                return Observable.Return(value.ToObject<T>());
            }
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            lock (sync)
            {
                entries[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            return Flush();
        }

        public IObservable<Unit> Flush()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, entries.ToString(Formatting.None));
            }
            return Observable.Return(Unit.Default);
        }
    }
}
