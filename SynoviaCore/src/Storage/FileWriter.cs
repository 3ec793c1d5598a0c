/*
 * Creates the folder when it is missing, then writes the text, replacing any file of that name.
 */
using System.IO;

namespace Synovia.Core.Storage
{
    public class FileWriter : IFileWriter
    {
        public void CreateTextFile(string content, string name, string filePath)
        {
            Directory.CreateDirectory(filePath);
            File.WriteAllText(Path.Combine(filePath, name), content);
        }
    }
}
