/*
 * Reports whether Android external storage can be read or written, and gives the app-specific
 * external files directory. The two flags come from the current storage state, and the directory
 * comes from the context the context provider supplies.
 */
using Android.OS;

namespace Synovia.Core.Storage
{
    public class ExternalStorage : IExternalStorage
    {
        private readonly IContextProvider contextProvider;

        public ExternalStorage(IContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public bool IsReadable
        {
            get
            {
                var state = Environment.ExternalStorageState;
                // A read-only mount counts as readable but not writable.
                return Environment.MediaMounted.Equals(state) ||
                       Environment.MediaMountedReadOnly.Equals(state);
            }
        }
        public bool IsWritable
        {
            get
            {
                var state = Environment.ExternalStorageState;
                return Environment.MediaMounted.Equals(state);
            }
        }

        public string FilesDir
        {
            get
            {
                // A null type asks for the top-level app-specific directory instead of a typed
                // subfolder.
                return (string)contextProvider.Context.GetExternalFilesDir(null);
            }
        }
    }
}
