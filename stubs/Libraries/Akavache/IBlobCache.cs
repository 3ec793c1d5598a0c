// Stand-in for Akavache's IBlobCache: only the members the project calls.
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A key-value store of objects; each observable emits once.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// The object stored under the key; errors with KeyNotFoundException when there is none.
        /// </summary>
        IObservable<T> GetObject<T>(string key);

        IObservable<Unit> InsertObject<T>(string key, T value);

        IObservable<Unit> Flush();
    }
}
