/*
 * Loads log files into memory with line and byte counts and merges several of them into one batch.
 * Each LogFileContents reads and measures its file when it is constructed. LogBatchContents.Append
 * then joins that text to the batch and adds the file's counts and path to running totals, so
 * callers build a batch by creating file objects and appending them in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EFT_LORDATIX.Models
{
    /// <summary>
    /// Stores the data contents of a log file, and meta-data such as number of lines
    /// </summary>
    class LogBatchContents
    {
        public string Contents { get; set; }
        public int NumLines { get; set; }
        public int SizeInBytes { get; set; }
        public List<string> FilePaths { get; }
        public LogBatchContents()
        {
            FilePaths = new List<string>();
        }

        /// <summary>
        /// Null input is ignored. Contents starts null, so the first append gives a newline
        /// followed by the file text. A file whose text is null still adds its counts and its path.
        /// </summary>
        public void Append(LogFileContents fileContents)
        {
            if (fileContents != null)
            {
                if (fileContents.Contents != null)
                    Contents = Contents + "\n" + fileContents.Contents;

                NumLines += fileContents.NumLines;
                SizeInBytes += fileContents.SizeInBytes;
                FilePaths.Add(fileContents.FilePath);
            }
        }
    }

    class LogFileContents
    {
        /// <summary>
        /// ASCII is used when no encoding is given, both for reading and for the byte count. A null
        /// path leaves every property at its default, so NumLines stays 0.
        /// </summary>
        public LogFileContents(string filePath, Encoding encoding = null)
        {
            FilePath = filePath;
            if (filePath != null)
            {
                Contents = File.ReadAllText(filePath, encoding ?? Encoding.ASCII);
                if (Contents != null)
                {
                    Contents = Contents.Trim();
                }
                LastModified = File.GetLastWriteTime(filePath);
            }

            if (Contents != null)
            {
                // Counts newlines after trimming: text a, newline, b, newline is trimmed to a,
                // newline, b, which gives 2. An empty file still gives 1.
                NumLines = Contents.Count(s => s == '\n') + 1;
                if (encoding != null)
                {
                    SizeInBytes = encoding.GetByteCount(Contents);
                }
                else
                {
                    SizeInBytes = Encoding.ASCII.GetByteCount(Contents);
                }
            }
            
        }

        public string Contents { get; set; }
        public int NumLines { get; set; }
        public int SizeInBytes { get; set; }
        public DateTime LastModified { get; set; }
        public string FilePath { get; set; }
    }
}
