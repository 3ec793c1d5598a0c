/*
 * Extracts a compressed archive held in memory into a folder and returns whether it succeeded.
 */
using System.Threading.Tasks;
using PCLStorage;

namespace Synovia.Core.Compression
{
    public interface ICompression
    {
        Task<bool> ExtractFileToFolderAsync(IFolder folder, byte[] data);
    }
}
