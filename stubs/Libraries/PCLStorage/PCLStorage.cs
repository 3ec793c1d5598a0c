// Stand-in for PCLStorage over System.IO: only the members the project calls.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption
    {
        FailIfExists,
        OpenIfExists
    }

    public interface IFolder
    {
        string Path { get; }

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    /// <summary>
    /// A folder of the local file system.
    /// </summary>
    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
            {
                throw new IOException($"The folder {path} exists");
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }
    }

    /// <summary>
    /// The file system whose local storage is a folder chosen at construction.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public FileSystem(string localStoragePath)
        {
            LocalStorage = new FileSystemFolder(localStoragePath);
        }

        public IFolder LocalStorage { get; }
    }
}
