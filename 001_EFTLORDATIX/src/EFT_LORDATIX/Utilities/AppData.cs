using System;
using System.IO;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Locates the plug-in's state files (grace period "util", licence schedule "lcr") in the
    /// user's application-data folder, under EFT-RENLAREX.
    /// </summary>
    public static class AppData
    {
        private const string FOLDER = "EFT-RENLAREX";

        public static string getAppDataFilePath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FOLDER, fileName);
        }
    }
}
