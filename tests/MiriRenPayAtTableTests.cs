/*
 * Tests pay at the table through MiriRen on two links: an XML link on XmlPort and a JSON Core link
 * on CorePort. The PayAtTableSide fixture starts a MiriRenGateway with both ports and writes the
 * tmcpayattable.p12 it needs from the localhost key and certificate using openssl. It then
 * launches one Pos.exe per pipe in table mode, seeded with Seed, and captures each one's output.
 * Each request runs PatTerminal.exe once through Terminal and parses what it prints. Payments are
 * checked through the POS's printed line via Payment. Payment tests change the seeded balances, so
 * their follow-up reads rely on the earlier request having been applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// MiriRen with both pay-at-table listeners on (tmcpayattable.p12 made from the run's localhost
    /// certificate), and the POS side of pay at the table on each pipe, seeded with the same tables.
    /// </summary>
    public sealed class PayAtTableSide : IDisposable
    {
        /// <summary>
        /// Tables are separated by ';', each written as number=name: followed by comma-separated
        /// check/amount/tax entries. Table 12's total is 4520 + 3000 = 7520, which both Core tests
        /// expect.
        /// </summary>
        public const string Seed = "12=Patio:1201/4520/590,1202/3000/390;14=Bar & Grill:1401/1850/240;15=Terrace:1501/6400/830";
        /// <summary>
        /// Two separate free ports: one for the XML listener and one for the Core listener.
        /// Terminal picks between them by mode.
        /// </summary>
        public readonly int XmlPort = TestSupport.FreePort(), CorePort = TestSupport.FreePort();
        public readonly MiriRenGateway MiriRen;
        /// <summary>
        /// Lines each POS prints, keyed by pipe name. Every list is filled on its process's reader
        /// thread, so all readers lock the list itself.
        /// </summary>
        public readonly Dictionary<string, List<string>> PosOutput = new Dictionary<string, List<string>>();
        readonly List<Process> posSides = new List<Process>();

        public PayAtTableSide()
        {
            string tls = TestSupport.TlsFolder();
            MiriRen = new MiriRenGateway(false, null, "PayAtTablePort", XmlPort.ToString(), "CorePayAtTableDirectPort", CorePort.ToString());
            // Runs in the TLS folder so that the relative localhost.key and localhost.pem resolve.
            // It writes the bundle into MiriRen's folder with SHA-1/3DES encryption and MAC chosen
            // explicitly instead of openssl's defaults.
            var openssl = Process.Start(new ProcessStartInfo("openssl", "pkcs12 -export -inkey localhost.key -in localhost.pem -out \"" +
                Path.Combine(MiriRen.Folder, "tmcpayattable.p12") + "\" -passout pass:CERTIFICATE_PASSWORD -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1")
            { WorkingDirectory = tls, UseShellExecute = false });
            // The fixture fails outright if openssl takes more than 10 seconds or exits non-zero.
            Assert.True(openssl.WaitForExit(10000) && openssl.ExitCode == 0);
            foreach (string pipe in new[] { "VelPayAtTable", "MiriRenAtTable" })
            {
                var lines = PosOutput[pipe] = new List<string>();
                var pos = TestSupport.StartMono(TestSupport.RepoPath("stubs", "Pos", "bin", "Debug", "net48", "Pos.exe"), "table " + pipe + " \"" + Seed + "\"", MiriRen.Folder, true);
                pos.OutputDataReceived += (s, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
                pos.BeginOutputReadLine();
                posSides.Add(pos);
            }
            // Waits up to 20 seconds until every POS has printed at least one line and both ports
            // appear among active TCP listeners. On timeout it falls through without failing, so
            // the first request shows the problem.
            var until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until && !(PosOutput.Values.All(l => { lock (l) return l.Count > 0; }) &&
                   new[] { XmlPort, CorePort }.All(p => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == p))))
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>The POS side's payment line that the last request left, once it is printed.</summary>
        public string Payment(string pipe, string table, string check)
        {
            // Polls every 50 ms for up to 5 seconds and returns null if nothing matches.
            // LastOrDefault takes the newest line, so a check paid twice yields its latest state.
            // The space after the check number keeps check 140 from matching a line for 1401.
            var lines = PosOutput[pipe];
            for (var until = DateTime.Now.AddSeconds(5); DateTime.Now < until; System.Threading.Thread.Sleep(50))
                lock (lines)
                {
                    string line = lines.LastOrDefault(l => l.StartsWith("payment: table " + table + " check " + check + " "));
                    if (line != null)
                        return line;
                }
            return null;
        }

        /// <summary>Runs the terminal stand-in for one request and returns what it printed (the reply and a newline).</summary>
        public string Terminal(string mode, string request)
        {
            // The XML link is addressed as localhost and the Core link as 127.0.0.1. Double quotes
            // in the request are backslash-escaped so the request stays one quoted argument.
            // ca.pem from the TLS folder comes last.
            string args = mode + (mode == "xml" ? " localhost " + XmlPort : " 127.0.0.1 " + CorePort) + " \"" + request.Replace("\"", "\\\"") + "\" \"" +
                          Path.Combine(TestSupport.TlsFolder(), "ca.pem") + "\"";
            using (var terminal = TestSupport.StartMono(TestSupport.RepoPath("stubs", "PatTerminal", "bin", "Debug", "net48", "PatTerminal.exe"), args, MiriRen.Folder, true))
            {
                // Standard output is read to its end before WaitForExit, so a full output pipe
                // cannot stall the child while the test waits.
                string output = terminal.StandardOutput.ReadToEnd();
                Assert.True(terminal.WaitForExit(20000));
                return output;
            }
        }

        /// <summary>
        /// Kills any POS still running, deletes the /tmp/CoreFxPipe_ file for each pipe name, and
        /// disposes MiriRen last.
        /// </summary>
        public void Dispose()
        {
            foreach (var pos in posSides)
                if (!pos.HasExited)
                    pos.Kill();
            foreach (string pipe in PosOutput.Keys)
                File.Delete("/tmp/CoreFxPipe_" + pipe);
            MiriRen.Dispose();
        }
    }

    public class MiriRenPayAtTableTests : IClassFixture<PayAtTableSide>
    {
        readonly PayAtTableSide side;

        public MiriRenPayAtTableTests(PayAtTableSide side)
        {
            this.side = side;
        }

        /// <summary>The terminal's XML request: ttype 45 (get table) or 46 with a payment.</summary>
        static string XmlRequest(int id, int ttype, int table, int check, string payment = "")
        {
            // The terminal serial T-55 and server 7 are fixed here; replies are checked for
            // echoing them.
            return "<POSRequest><Ident id='" + id + "' ttype='" + ttype + "' termserialno='T-55' ver='2' tid='66001'/>" +
                   "<POSDefaultInfo server='7' table='" + table + "' check='" + check + "'/>" + payment + "</POSRequest>";
        }

        /// <summary>PayAtTable's reply: five digits giving the XML's length, then the XML.</summary>
        static XElement XmlReply(string reply)
        {
            // For example, a 120-character XML must be preceded by "00120". The terminal's
            // trailing newline is trimmed first so it is not counted.
            reply = reply.TrimEnd('\n');
            Assert.Equal(int.Parse(reply.Substring(0, 5)), reply.Length - 5);
            return XElement.Parse(reply.Substring(5));
        }

        /// <summary>
        /// data is spliced in verbatim after the server object, so callers start it with a comma.
        /// An empty string sends only the server.
        /// </summary>
        static string CoreRequest(string action, int id, string data)
        {
            return "{\"action\": \"" + action + "\", \"requestId\": \"" + id + "\", \"terminalId\": \"T-77\", \"merchantId\": \"M-1\", \"data\": {\"server\": {\"serverId\": \"7\"}" + data + "}}";
        }

        /// <summary>The Core link's reply as the terminal prints it: the 2-byte length prefix, then the JSON.</summary>
        static JObject CoreReply(string output, int id)
        {
            // The terminal prints the length on its own line, then the JSON and a final newline.
            // The last character is dropped and the text is split at the first newline only. The
            // length is compared in UTF-8 bytes, not characters, and requestId and terminalId must
            // echo the request.
            string[] parts = output.Substring(0, output.Length - 1).Split(new[] { '\n' }, 2);
            Assert.Equal(int.Parse(parts[0]), Encoding.UTF8.GetByteCount(parts[1]));
            var reply = JObject.Parse(parts[1]);
            Assert.Equal(id.ToString(), (string)reply["requestId"]);
            Assert.Equal("T-77", (string)reply["terminalId"]);
            return reply;
        }

        /// <summary>
        /// Each Check becomes tableno/tablename/chkno/amt/taxamt, joined by spaces in document
        /// order, matching Seed's layout.
        /// </summary>
        static string Checks(IEnumerable<XElement> checks)
        {
            return string.Join(" ", checks.Select(c => (string)c.Attribute("tableno") + "/" + (string)c.Attribute("tablename") + "/" +
                (string)c.Attribute("chkno") + "/" + (string)c.Attribute("amt") + "/" + (string)c.Attribute("taxamt")));
        }

        /// <summary>
        /// With check 0 the reply lists both seeded checks of table 12, in seed order, under the
        /// echoed request id and server.
        /// </summary>
        [Fact]
        public void PayAtTable_GetTable_ReturnsThePosChecksOfTheTableAsXml()
        {
            var reply = XmlReply(side.Terminal("xml", XmlRequest(101, 45, 12, 0)));
            Assert.Equal("101", (string)reply.Element("Ident").Attribute("id"));
            var info = reply.Element("POSDefaultInfo");
            Assert.Equal("1 SUCCESS 7", info.Attribute("res").Value + " " + info.Attribute("rtext").Value + " " + info.Attribute("server").Value);
            Assert.Equal("12/Patio/1201/4520/590 12/Patio/1202/3000/390", Checks(reply.Descendants("Check")));
        }

        /// <summary>
        /// Seed check 1401 is 1850. Paying 1000 with a 150 tip leaves 1850 − 1000 = 850. The
        /// follow-up get-table then shows that balance and the stored details of the payment.
        /// </summary>
        [Fact]
        public void PayAtTable_ApplyPayment_ReachesThePosWithTheTerminalsAmounts()
        {
            string payment = "<Payment pamt='1000' tamt='150' cback='0' schrg='0' cardtype='2' acct='4242' refno='R-88' paymentnum='1'/>";
            var reply = XmlReply(side.Terminal("xml", XmlRequest(102, 46, 14, 1401, payment)));
            Assert.Equal("102 T-55 46", string.Join(" ", reply.Element("Ident").Attributes().Select(a => a.Value)));
            var info = reply.Element("POSDefaultInfo");
            Assert.Equal("14 1 SUCCESS", info.Attribute("table").Value + " " + info.Attribute("res").Value + " " + info.Attribute("rtext").Value);
            // Terminal card type 2 (VISA) is the POS's brand 1; the tip is what came on top of the amount.
            Assert.Equal("payment: table 14 check 1401 amount 1000 tip 150 card 1 balance 850 tips 150", side.Payment("VelPayAtTable", "14", "1401"));

            var check = XmlReply(side.Terminal("xml", XmlRequest(103, 45, 14, 0))).Descendants("Check").Single();
            Assert.Equal("Bar & Grill 850 1 R-88 T-55 4242 2", string.Join(" ", new[] { "tablename", "amt", "paymentnum", "refno", "termserialno", "last4", "cardtype" }.Select(a => check.Attribute(a).Value)));
        }

        [Fact]
        public void Core_GetTables_ListsThePosTablesWithTheirTotals()
        {
            // Table 12's remaining amount equals its total because no test pays on table 12. Table
            // 14's total stays 1850 from the seed.
            var reply = CoreReply(side.Terminal("core", CoreRequest("getTables", 5001, "")), 5001);
            Assert.Equal("200 OK", reply["status"] + " " + reply["statusDesc"]);
            var tables = (JArray)reply["data"]["tables"];
            Assert.Equal(new[] { "12", "14", "15" }, tables.Select(t => (string)t["tableId"]));
            Assert.Equal(7520, (int)tables[0]["tableTotalAmount"]);
            Assert.Equal(7520, (int)tables[0]["tableRemainingAmount"]);
            Assert.Equal(1850, (int)tables[1]["tableTotalAmount"]);

            // A quote in an id stays inside its JSON string, to the POS and back.
            string quoted = side.Terminal("core", CoreRequest("getTables", 5006, "").Replace("\"5006\"", "\"50\\u002206\""));
            reply = JObject.Parse(quoted.Split(new[] { '\n' }, 2)[1]);
            Assert.Equal("50\"06", (string)reply["requestId"]);
            Assert.Equal(3, reply["data"]["tables"].Count());
        }

        [Fact]
        public void Core_GetTable_ListsTheChecksOfTheTable()
        {
            var reply = CoreReply(side.Terminal("core", CoreRequest("getTable", 5002, ", \"tableId\": \"12\"")), 5002);
            Assert.Equal("200", (string)reply["status"]);
            var table = reply["data"]["table"];
            Assert.Equal("12", (string)table["tableId"]);
            Assert.Equal(7520, (int)table["tableTotalAmount"]);
            Assert.Equal("1201:4520 1202:3000", string.Join(" ", table["checks"].Select(c => c["checkId"] + ":" + c["remainingAmount"])));
        }

        [Fact]
        public void Core_ApplyPayment_PaysTheCheckAndAnswersLengthPrefixed()
        {
            // Check 1501 starts at 6400. Paying 2300 including a 300 tip applies 2000 and leaves
            // 4400. VISA maps to card 1, the same brand the XML link's card type 2 gave.
            string payment = ", \"check\": {\"tableId\": \"15\", \"checkId\": \"1501\"}, \"payment\": {\"paidAmount\": 2300, \"tipAmount\": 300, \"tenderType\": \"CARD\", \"card\": {\"cardType\": \"VISA\"}}";
            var reply = CoreReply(side.Terminal("core", CoreRequest("applyPayment", 5003, payment)), 5003);
            Assert.Equal("200 OK", reply["status"] + " " + reply["statusDesc"]);
            // The paid amount includes the tip: the check is paid the rest.
            Assert.Equal("payment: table 15 check 1501 amount 2000 tip 300 card 1 balance 4400 tips 300", side.Payment("MiriRenAtTable", "15", "1501"));

            var table = CoreReply(side.Terminal("core", CoreRequest("getTable", 5004, ", \"tableId\": \"15\"")), 5004)["data"]["table"];
            Assert.Equal(4400, (int)table["checks"].Single()["remainingAmount"]);
        }

        [Fact]
        public void UnknownTable_CarriesThePosErrorToTheTerminal_OnBothLinks()
        {
            // Table 99 is not in the seed. The two links report this with different codes and
            // texts, and the Core reply carries no data object.
            var info = XmlReply(side.Terminal("xml", XmlRequest(104, 45, 99, 0))).Element("POSDefaultInfo");
            Assert.Equal("951 TABLE DOES NOT EXIST", info.Attribute("res").Value + " " + info.Attribute("rtext").Value);

            var reply = CoreReply(side.Terminal("core", CoreRequest("getTable", 5005, ", \"tableId\": \"99\"")), 5005);
            Assert.Equal("615 NO OPEN TABLES", reply["status"] + " " + reply["statusDesc"]);
            Assert.Null(reply["data"]);
        }
    }
}
