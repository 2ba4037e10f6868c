/*
 * A disk implementation of IFileSystem that hands each call straight to System.IO.
 */
using System.IO;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Disk-backed IFileSystem. CreateText also creates the missing parent folder.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public StreamWriter CreateText(string path)
        {
            // CreateDirectory does nothing when the folder already exists, so a file can be
            // written into a folder that has not been made yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.CreateText(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
