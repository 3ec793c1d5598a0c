/*
 * Unpacks an archive held in memory into a PCLStorage folder. ExtractFileToFolderAsync opens the
 * bytes with SharpCompress and writes each file entry to a file named by its entry key. It skips
 * directory entries and keys that IsRelativeEntryPath rejects. It returns false when the archive
 * cannot be opened or any step throws, and true otherwise, even when the archive holds no file
 * entries.
 */
using System.Threading.Tasks;
using Common.Logging;
using PCLStorage;
using SharpCompress.Readers;
using System.IO;

namespace Synovia.Core.Compression
{
    public class Compression : ICompression
    {
        private static readonly ILog Log = LogManager.GetLogger<Compression>();

        public async Task<bool> ExtractFileToFolderAsync(IFolder folder, byte[] data)
        {
            var success = false;
            try
            {
                using (var zipStream = new MemoryStream(data))
                {
                    // ReaderFactory picks the archive format from the stream contents; the
                    // MemoryStream itself is closed by the surrounding using block.
                    var reader = ReaderFactory.Open(zipStream, new ReaderOptions { LeaveStreamOpen = true });
                    if (reader != null)
                    {
                        // Set as soon as the archive opens; the catch sets it back, so a later
                        // exception still returns false.
                        success = true;
                        while (reader.MoveToNextEntry())
                        {
                            if (!reader.Entry.IsDirectory)
                            {
                                // A rejected key is logged and skipped instead of failing the
                                // whole extraction.
                                if (!IsRelativeEntryPath(reader.Entry.Key))
                                {
                                    Log.Warn("Skipping zip entry with invalid path: " + reader.Entry.Key);
                                    continue;
                                }
                                using (var strm =  await folder.OpenFileWriteStreamAsync(reader.Entry.Key).ConfigureAwait(false))
                                {
                                    reader.WriteEntryTo(strm);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Warn("Failed to extract file to " + folder.Path + ", error message: " + ex.Message);
                // Files written before the exception remain in the folder; only the return value
                // reports the failure.
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Accepts only keys that stay below the target folder. For example "a/b.txt" and
        /// "a\\b.txt" pass, while "/a", "C:x", "a/../b" and an empty key fail. A segment is
        /// rejected only when it equals ".." exactly, so "..a/b" passes.
        /// </summary>
        private static bool IsRelativeEntryPath(string entryKey)
        {
            if (string.IsNullOrEmpty(entryKey) || entryKey.StartsWith("/") || entryKey.StartsWith("\\") || entryKey.Contains(":"))
            {
                return false;
            }
            foreach (var segment in entryKey.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }
            return true;
        }

    }
}
