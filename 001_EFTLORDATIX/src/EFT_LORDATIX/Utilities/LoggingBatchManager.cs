using System.IO;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Folder and current file of the JSON log batches written by the plug-in's NLog "jsonfile"
    /// target. The folder is the plug-in's log folder.
    /// </summary>
    public static class LoggingBatchManager
    {
        private const string BATCH_FOLDER = "C:/EFT-RENLAREX/log";

        public static string CurrentBatchFilePath { get; set; }

        public static string GetBatchFolderPath()
        {
            return BATCH_FOLDER;
        }

        public static void CreateBatchesFolderIfNotExists()
        {
            Directory.CreateDirectory(BATCH_FOLDER);
        }
    }
}
