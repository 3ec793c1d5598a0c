/*
 * Writes string content to a text file, given a file name and a file path.
 */
namespace Synovia.Core.Storage
{
    public interface IFileWriter
    {
        void CreateTextFile(string content, string name, string filePath);
    }
}
