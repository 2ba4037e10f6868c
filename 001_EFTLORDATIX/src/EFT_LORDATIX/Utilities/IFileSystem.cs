/*
 * Puts file existence checks, whole-file text reads, text-file creation and deletion behind an
 * interface.
 */
using System.IO;

namespace EFT_LORDATIX.Utilities
{
    public interface IFileSystem
    {
        bool Exists(string path);

        string ReadAllText(string path);

        StreamWriter CreateText(string path);

        void Delete(string path);
    }
}
