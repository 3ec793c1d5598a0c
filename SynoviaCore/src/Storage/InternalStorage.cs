namespace Synovia.Core.Storage
{
    /// <summary>
    /// The app's internal files folder, from the Android context.
    /// </summary>
    public class InternalStorage : IInternalStorage
    {
        private readonly IContextProvider contextProvider;

        public InternalStorage(IContextProvider contextProvider)
        {
            this.contextProvider = contextProvider;
        }

        public string FilesDir => contextProvider.Context.FilesDir.AbsolutePath;
    }
}
