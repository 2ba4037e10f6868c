/*
 * Runs two console tools from the repository's build output under Mono, each in a fresh temporary
 * folder. Before each run the test writes the binary data files the tool reads, built byte by byte
 * at fixed record offsets by ItemRecord and PunchFile. Afterwards it checks the files the tool
 * rewrote or exported, and the text it printed. RunMono reads all standard output before waiting,
 * and allows the tool one minute to exit.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Runs the two console tools (003, 005) under Mono the way a user does.</summary>
    public class ConsoleToolsTests
    {
        static string TempDir()
        {
            // A new GUID in each name keeps separate runs and separate tests from sharing data
            // files.
            string dir = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string RunMono(string exe, string args, string workDir)
        {
            using (var p = TestSupport.StartMono(exe, args, workDir, true))
            {
                // Standard output is read to the end before WaitForExit, so a tool that prints a
                // lot cannot block on a full pipe while the test waits for it.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>
        /// Builds one 1151-byte item record. The ASCII name starts at offset 0. When taxIndex is 0
        /// or more, the byte at 150 + taxIndex is set to 1, so an index of 3 marks byte 153. The
        /// flag byte divers1 sits at 298. A negative taxIndex leaves the whole tax area zero.
        /// </summary>
        static byte[] ItemRecord(string name, int taxIndex, byte divers1)
        {
            var rec = new byte[1151];
            Encoding.ASCII.GetBytes(name).CopyTo(rec, 0);
            if (taxIndex >= 0) rec[150 + taxIndex] = 1;
            rec[298] = divers1;
            return rec;
        }

        [Fact]
        public void IncludedItemsScript_FlagsTaxIncludedItems()
        {
            string dir = TempDir();
            var data = new MemoryStream();
            data.Write(ItemRecord("COFFEE", 3, 0x04), 0, 1151);   // qualifies
            data.Write(ItemRecord("MUFFIN", -1, 0x04), 0, 1151);  // no tax-included byte
            data.Write(ItemRecord("", 0, 0x00), 0, 1151);         // blank name: skipped
            data.Write(new byte[] { 9, 9, 9 }, 0, 3);              // trailing partial record
            byte[] before = data.ToArray();
            File.WriteAllBytes(Path.Combine(dir, "file1802.dat"), before);

            string exe = TestSupport.RepoPath("003_IncludedItemsScript", "bin", "Debug", "net48", "IncludedItemsScript.exe");
            RunMono(exe, "", dir);

            byte[] after = File.ReadAllBytes(Path.Combine(dir, "file1802.dat"));
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(dir, "file1802.dat.backup")));
            // COFFEE has a name, a tax byte and flag 0x04, so its flag gains bit 0x01: 0x04
            // becomes 0x05.
            Assert.Equal(0x05, after[298]);
            // MUFFIN keeps 0x04 because no tax byte is set. The next check shows that the
            // blank-named third record keeps 0x00 even though its tax byte is set.
            Assert.Equal(0x04, after[1151 + 298]);
            Assert.Equal(0x00, after[2 * 1151 + 298]);
            // Putting the first flag back to 0x04 and comparing the whole file shows that byte 298
            // of the first record was the only change. The three trailing bytes of the partial
            // record came through untouched as well.
            after[298] = 0x04;
            Assert.Equal(before, after);

            // Where the data file is missing, the run fails with an exit code instead of quietly.
            using (var p = TestSupport.StartMono(exe, "", TempDir(), true))
            {
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(1, p.ExitCode);
            }
        }

        static string VtaeFolder()
        {
            // The exe and its JSON library are copied into the same fresh folder that receives the
            // data files and the EXPORTS output.
            string dir = TempDir();
            string bin = TestSupport.RepoPath("005_ObbeVel", "bin", "Debug", "net48");
            foreach (var f in new[] { "VTAE.exe", "Newtonsoft.Json.dll" })
                File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
            return dir;
        }

        /// <summary>
        /// Builds an 80-record punch file of 88 bytes per record. Each record holds the time-in as
        /// Int32 Unix seconds at offset 0, the time-out at offset 4 (left zero when null) and the
        /// task index byte at 16. Unused records stay all zero. The DateTimes have an unspecified
        /// Kind, so DateTimeOffset reads them as local time. A 09:00 to 17:00 punch is therefore
        /// 28800 seconds apart whatever the zone.
        /// </summary>
        static byte[] PunchFile(params (DateTime timeIn, DateTime? timeOut, byte task)[] punches)
        {
            var file = new byte[80 * 88];
            for (int i = 0; i < punches.Length; i++)
            {
                int at = i * 88;
                BitConverter.GetBytes((int)new DateTimeOffset(punches[i].timeIn).ToUnixTimeSeconds()).CopyTo(file, at);
                if (punches[i].timeOut.HasValue)
                    BitConverter.GetBytes((int)new DateTimeOffset(punches[i].timeOut.Value).ToUnixTimeSeconds()).CopyTo(file, at + 4);
                file[at + 16] = punches[i].task;
            }
            return file;
        }

        [Fact]
        public void Vtae_ExportsAttendanceInRange()
        {
            string dir = VtaeFolder();
            // Three employee records of 609 bytes each. Record 0 is left blank. ALICE is record 1,
            // with Int32 payroll code 4242 at offset 164 of her record. BOB is record 2.
            var employes = new byte[3 * 609];
            Encoding.ASCII.GetBytes("ALICE").CopyTo(employes, 1 * 609);
            BitConverter.GetBytes(4242).CopyTo(employes, 1 * 609 + 164);
            Encoding.ASCII.GetBytes("BOB").CopyTo(employes, 2 * 609);
            File.WriteAllBytes(Path.Combine(dir, "employes.dat"), employes);
            // Forty task records of 35 bytes each. CASHIER is record 2, which matches the task
            // byte 2 in every punch.
            var tasks = new byte[40 * 35];
            Encoding.ASCII.GetBytes("CASHIER").CopyTo(tasks, 2 * 35);
            File.WriteAllBytes(Path.Combine(dir, "fonction.dat"), tasks);
            // The number in horo001.dat ties these punches to employee record 1, as the json["1"]
            // checks below show.
            File.WriteAllBytes(Path.Combine(dir, "horo001.dat"), PunchFile(
                (new DateTime(2024, 3, 1, 9, 0, 0), new DateTime(2024, 3, 1, 17, 0, 0), 2),
                (new DateTime(2024, 3, 2, 10, 0, 0), null, 2),
                (new DateTime(2024, 2, 20, 9, 0, 0), new DateTime(2024, 2, 20, 12, 0, 0), 2)));
            File.WriteAllBytes(Path.Combine(dir, "horo002.dat"), PunchFile(
                (new DateTime(2024, 4, 1, 9, 0, 0), new DateTime(2024, 4, 1, 17, 0, 0), 2)));

            string output = RunMono(Path.Combine(dir, "VTAE.exe"), "2024-03-01 2024-03-02", dir);

            Assert.Contains("Processing complete", output);
            var json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "EXPORTS", "HORO", "attendance_output.json")));
            // BOB's only punch is in April, outside the range, so he has no entry at all.
            Assert.Null(json["2"]);
            var alice = json["1"];
            Assert.Equal("ALICE", (string)alice["EmployeeName"]);
            Assert.Equal(4242, (int)alice["PayrollCode"]);
            var punches = (JArray)alice["Punches"];
            // The 20 February punch is dropped. The open punch at 10:00 on 2 March is kept, so the
            // end date covers that day.
            Assert.Equal(2, punches.Count);
            Assert.Equal("CASHIER", (string)punches[0]["TaskDescription"]);
            Assert.Equal("08:00:00", (string)punches[0]["TotalTime"]);
            // The punch with no time-out exports TimeOut as JSON null. Its PunchIndex 1 is its
            // slot number within horo001.dat.
            Assert.Equal(JTokenType.Null, punches[1]["TimeOut"].Type);
            Assert.Equal(1, (int)punches[1]["PunchIndex"]);
        }

        [Fact]
        public void Vtae_WrongArgumentCountPrintsUsage()
        {
            // A single date is one argument short. The usage text is expected on standard output,
            // and the exit code is not checked.
            string output = RunMono(TestSupport.RepoPath("005_ObbeVel", "bin", "Debug", "net48", "VTAE.exe"), "2024-03-01", Path.GetTempPath());
            Assert.Contains("Usage: VTAE.exe <start_date> <end_date>", output);
        }
    }
}
