/*
 * Exposes the path of the internal storage files directory.
 */
using Android.Content;
using Android.OS;
using Common.Logging;

namespace Synovia.Core.Storage
{
    public interface IInternalStorage
    {
        string FilesDir { get; }
    }
}
