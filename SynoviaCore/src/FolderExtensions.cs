using System.IO;
using System.Threading.Tasks;
using PCLStorage;

namespace Synovia.Core
{
    public static class FolderExtensions
    {
        /// <summary>
        /// Opens the file at the relative path for writing, creating its folders and replacing
        /// the file.
        /// </summary>
        public static Task<Stream> OpenFileWriteStreamAsync(this IFolder folder, string relativePath)
        {
            string path = Path.Combine(folder.Path, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return Task.FromResult<Stream>(new FileStream(path, FileMode.Create, FileAccess.Write));
        }
    }
}
