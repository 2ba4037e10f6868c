/*
 * Makes a backup copy of a fixed-record data file, then scans it in 1151-byte records. For each
 * record with a non-blank description and any of five bytes at offsets 150–154 equal to 1, it sets
 * bit 0 of the byte at offset 298 and rewrites that record in place. Main runs the update only
 * after the copy succeeds, and any exception prints its message and sets exit code 1.
 */
using System;
using System.IO;
using System.Text;

namespace IncludedItemsScript
{
    class Program
    {
        const string FILE_PATH = "file1802.dat";
        const int MAXNBTAXE = 5;
        const int DIVERS1_OFFSET = 298;
        static void Main(string[] args)
        {
            try
            {
                string backupPath = FILE_PATH + ".backup";
                // Overwrite is true, so an older backup is replaced, and the copy is made before
                // any record is written.
                File.Copy(FILE_PATH, backupPath, true);
                
                ModifyItems();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message);
                Environment.ExitCode = 1;
                return;
            }
        }
        
        static void ModifyItems()
        {
            int modifiedCount = 0;
            int totalCount = 0;
            
            using (FileStream fs = new FileStream(FILE_PATH, FileMode.Open, FileAccess.ReadWrite))
            {
                byte[] data = new byte[1151];
                int recordNumber = 0;
                
                // A read that returns fewer than 1151 bytes, such as a trailing partial record,
                // ends the loop and leaves that data untouched.
                while (fs.Read(data, 0, data.Length) == data.Length)
                {
                    recordNumber++;
                    totalCount++;
                    
                    // Start of the record just read: after the third record, 3453 minus 1151 gives
                    // 2302.
                    long currentPosition = fs.Position - data.Length;
                    
                    // Trimming null padding lets an all-null description count as empty, so that
                    // record is skipped.
                    string description = Encoding.ASCII.GetString(data, 0, 35).Trim('\0');
                    
                    if (string.IsNullOrWhiteSpace(description))
                        continue;
                    
                    bool isIncluded = false;
                    for (int taxIndex = 0; taxIndex < MAXNBTAXE; taxIndex++)
                    {
                        int taxOffset = 150 + taxIndex; 
                        byte taxValue = data[taxOffset];
                        // Only the exact value 1 marks the record, so other nonzero bytes do not.
                        if (taxValue == 1)
                        {
                            isIncluded = true;
                        }
                    }
                    Console.WriteLine();
                    if(isIncluded){
                        byte originalDivers1 = data[DIVERS1_OFFSET];
                        // For example, 0x04 becomes 0x05, while 0x05 stays 0x05 and needs no
                        // write.
                        byte newDivers1 = (byte)(originalDivers1 | 0x01);
                        
                        if (originalDivers1 != newDivers1)
                        {
                            data[DIVERS1_OFFSET] = newDivers1;
                            // Seeking back makes the write overwrite the same record, and it
                            // leaves the position at the record's end for the next read.
                            fs.Position = currentPosition;
                            fs.Write(data, 0, data.Length);
                            modifiedCount++;
                        }
                    }
                    else{
                    }
                }
            }
        }
    }
}
