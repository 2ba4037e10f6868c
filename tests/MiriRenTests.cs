/*
 * Tests MiriRen end to end by running a private copy of its build under Mono and talking to its
 * pipe lanes through the POS stub program, checking each framed JSON reply. The MiriRenGateway
 * constructor copies the build into a temporary folder, rewrites the copy's config, starts the
 * process and waits for the lane sockets. Its Pos method runs the stub on one lane, and its
 * Dispose method kills the process and removes the sockets. MiriRenTests shares one gateway across
 * its tests, and each test uses its own lanes. MiriRenCloseTests builds a fresh gateway per test,
 * because those tests end or keep alive the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// A copy of MiriRen run under Mono (in the test's Xvfb display) with its own pipe base name, and
    /// the POS stand-in that talks to one of its lanes.
    /// </summary>
    public sealed class MiriRenGateway : IDisposable
    {
        /// <summary>
        /// Keeps only the letters a–f of a GUID's hex, so each gateway gets its own name and the
        /// only digit in a socket path is the lane number that SocketPath appends.
        /// </summary>
        public readonly string Name = "MiriRenTest" + new string(Guid.NewGuid().ToString("N").Where(char.IsLetter).ToArray());
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "miriren-" + Guid.NewGuid().ToString("N"));
        public readonly Process Process;

        public MiriRenGateway() : this(false) { }

        /// <param name="preload">The pty shim: MiriRen runs with it in LD_PRELOAD and opens serial port N as /dev/pts/N.</param>
        /// <param name="settings">more app settings of MiriRen.exe.config, as key, value, key, value…</param>
        internal MiriRenGateway(bool byPassClose, string preload = null, params string[] settings)
        {
            // The whole build output is copied so that the config edits below change only this
            // copy; the folder is new, so File.Copy meets no existing file.
            string bin = TestSupport.RepoPath("002_ZenmeTec", "bin", "Debug", "net48");
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(bin))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            string config = Path.Combine(Folder, "MiriRen.exe.config");
            var xml = XDocument.Load(config);
            foreach (var add in xml.Descendants("add"))
            {
                if ((string)add.Attribute("key") == "PipeBaseName") add.SetAttributeValue("value", Name);
                if ((string)add.Attribute("key") == "ByPassCloseMiriRen") add.SetAttributeValue("value", byPassClose ? "true" : "false");
                // Settings come in pairs with the value after its key, so ("Timeout", "5") sets
                // Timeout to "5"; keys that the config lacks are not added.
                int setting = Array.IndexOf(settings, (string)add.Attribute("key"));
                if (setting >= 0) add.SetAttributeValue("value", settings[setting + 1]);
            }
            if (preload != null)
                xml.Descendants("appSettings").Single().Add(new XElement("add", new XAttribute("key", "SerialPortName"), new XAttribute("value", "/dev/pts/{0}")));
            xml.Save(config);

            Process = TestSupport.StartMono(Path.Combine(Folder, "MiriRen.exe"), "", Folder, false, preload);
            // Waits up to 30 seconds for lane 5's socket file and does not throw on timeout, so a
            // slow start shows up later as a missing socket.
            var until = DateTime.Now.AddSeconds(30);
            while (!File.Exists(SocketPath(5)) && DateTime.Now < until)
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// For a name "MiriRenTestab", lane 3 gives "/tmp/CoreFxPipe_MiriRenTestab3".
        /// </summary>
        public string SocketPath(int lane) => "/tmp/CoreFxPipe_" + Name + lane;

        public string LogPath(string lane) => Path.Combine(Folder, lane + ".log");

        /// <summary>Runs the POS stand-in on a lane: the greeting, then one reply line per request.</summary>
        public List<string> Pos(int lane, params string[] requests)
        {
            // The stub gets the lane and pipe base name as arguments.
            using (var pos = TestSupport.StartMono(TestSupport.RepoPath("stubs", "Pos", "bin", "Debug", "net48", "Pos.exe"), lane + " " + Name, Folder, true))
            {
                foreach (string request in requests)
                    pos.StandardInput.WriteLine(request);
                // Closing stdin tells the stub that no more requests follow.
                pos.StandardInput.Close();
                // Output is read to its end before WaitForExit, so the stub cannot block on a full
                // stdout pipe.
                string output = pos.StandardOutput.ReadToEnd();
                Assert.True(pos.WaitForExit(60000));
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToList();
            }
        }

        /// <summary>A framed reply: six digits giving the body's length, then the JSON body.</summary>
        public static JObject Reply(string line)
        {
            // For "000002{}" the prefix gives 2 and the body "{}" is 8 − 6 = 2 characters long.
            Assert.Equal(int.Parse(line.Substring(0, 6)), line.Length - 6);
            return JObject.Parse(line.Substring(6));
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            // The socket files are deleted after the wait; File.Delete does nothing for a lane
            // whose file is already gone.
            Process.WaitForExit(10000);
            for (int lane = 1; lane <= 5; lane++)
                File.Delete(SocketPath(lane));
        }
    }

    public class MiriRenTests : IClassFixture<MiriRenGateway>
    {
        readonly MiriRenGateway gateway;

        public MiriRenTests(MiriRenGateway gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void Start_OpensFiveLanesAndGreetsOnLane3()
        {
            for (int lane = 1; lane <= 5; lane++)
                Assert.True(File.Exists(gateway.SocketPath(lane)), "lane " + lane);
            // With no requests the stub prints only the greeting.
            var output = gateway.Pos(3);
            Assert.Matches(@"^greeting: \d{6}$", output.Single());
        }

        [Fact]
        public void LaneSession_StoresInitialization_RejectsNonJson_AndClosesThePipe()
        {
            // Nothing listens on this port, so every processor connection is refused.
            int port = TestSupport.FreePort();
            // The second type-28 request gets "pipe closed" in place of a reply, because the first
            // one closed the lane.
            var output = gateway.Pos(4,
                "{\"TransactionType\": 20, \"Acquirer\": 7, \"Language\": 1, \"LogPath\": \"" + gateway.LogPath("lane4") + "\", \"DeviceModel\": 8, \"CommunicationType\": 1, \"IpAddress\": \"127.0.0.1\", \"NoPort\": " + port + ", \"Timeout\": 5}",
                "hello",
                "{\"TransactionType\": 1, \"Amount\": 1250, \"NoCheck\": 42}",
                "{\"TransactionType\": 28}",
                "{\"TransactionType\": 28}");

            var init = MiriRenGateway.Reply(output[1]);
            Assert.Equal(20, (int)init["TransactionType"]);
            Assert.Equal(7, (int)init["Acquirer"]);
            Assert.Equal("BAD REQUEST", (string)MiriRenGateway.Reply(output[2])["Message"]);
            // The sale carries no acquirer: the lane's stored Initialization routes it to Elavon.
            var sale = MiriRenGateway.Reply(output[3]);
            Assert.Equal(7, (int)sale["Acquirer"]);
            Assert.Equal(port, (int)sale["NoPort"]);
            var close = MiriRenGateway.Reply(output[4]);
            Assert.Equal("CLOSE THE PIPE", (string)close["Message"]);
            Assert.Equal(1, (int)close["Result"]);
            Assert.Equal("pipe closed", output[5]);
        }

        [Fact]
        public void Dispatch_ReachesProcessorsAndAnswersTheirCommunicationErrors()
        {
            int port = TestSupport.FreePort();
            // %A and %L are replaced per lane with the acquirer and the language; the assertions
            // below get an English message with language 1 and a French one with language 0.
            string init = "{\"TransactionType\": 20, \"Acquirer\": %A, \"Language\": %L, \"LogPath\": \"" + gateway.LogPath("lane1") + "\", \"DeviceModel\": 8, \"CommunicationType\": 1, \"IpAddress\": \"127.0.0.1\", \"NoPort\": " + port + ", \"Timeout\": 5}";
            string sale = "{\"TransactionType\": 1, \"Amount\": 1250, \"NoCheck\": 42}";

            var elavon = gateway.Pos(1, init.Replace("%A", "7").Replace("%L", "1"), sale);
            Assert.Equal("CANNOT OPEN PORT", (string)MiriRenGateway.Reply(elavon[2])["Message"]);
            // The error reply keeps the sale's transaction type, 1.
            Assert.Equal(1, (int)MiriRenGateway.Reply(elavon[2])["TransactionType"]);

            var globalPayments = gateway.Pos(2, init.Replace("%A", "5").Replace("%L", "0"), sale);
            Assert.Equal(5, (int)MiriRenGateway.Reply(globalPayments[2])["Acquirer"]);
            Assert.Equal("OUVERTURE DU PORT IMPOSSIBLE", (string)MiriRenGateway.Reply(globalPayments[2])["Message"]);

            // Type 32 initializes acquirer 1000 with the GC_ host settings, and type 34 then asks
            // for a card balance.
            var givex = gateway.Pos(5,
                "{\"TransactionType\": 32, \"Acquirer\": 1000, \"Language\": 1, \"LogPath\": \"" + gateway.LogPath("lane5") + "\", \"GC_Host1\": \"127.0.0.1\", \"GC_Port1\": " + port + ", \"GC_Timeout\": 5}",
                "{\"TransactionType\": 34, \"NoCard\": \"6034000000000001\"}");
            var balance = MiriRenGateway.Reply(givex[2]);
            Assert.Equal(1000, (int)balance["Acquirer"]);
            Assert.Equal(0, (int)balance["Result"]);
            Assert.Equal("Connection refused", (string)balance["Message"]);
        }
    }

    /// <summary>
    /// These tests end or keep alive their process, so each one starts its own gateway instead of
    /// sharing a fixture.
    /// </summary>
    public class MiriRenCloseTests
    {
        [Fact]
        public void CloseApplication_EndsMiriRen()
        {
            using (var gateway = new MiriRenGateway())
            {
                Assert.Equal("pipe closed", gateway.Pos(1, "{\"TransactionType\": 23}")[1]);
                // Transaction type 23 makes MiriRen exit within 10 seconds.
                Assert.True(gateway.Process.WaitForExit(10000));
            }
        }

        [Fact]
        public void CloseApplication_WithBypassSetting_IsRefused()
        {
            // Passing true sets ByPassCloseMiriRen, so the process is still running after one
            // second and Dispose has to kill it.
            using (var gateway = new MiriRenGateway(true))
            {
                var reply = MiriRenGateway.Reply(gateway.Pos(1, "{\"TransactionType\": 23}")[1]);
                Assert.Equal("CLOSE MIRIREN IMPOSSIBLE", (string)reply["Message"]);
                Assert.False(gateway.Process.WaitForExit(1000));
            }
        }
    }
}
