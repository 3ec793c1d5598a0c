/*
 * Describes external storage: whether it can be read or written, and the path of its files
 * directory.
 */
using Android.OS;
using Environment = Android.OS.Environment;

namespace Synovia.Core.Storage
{

    public interface IExternalStorage
    {
        bool IsReadable { get; }
        bool IsWritable { get; }
        string FilesDir { get; }
    }
}
