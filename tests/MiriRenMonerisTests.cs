/*
 * Runs end-to-end tests of Moneris payments through a MiriRen gateway, using separate Mono
 * processes as the terminal, cloud, acquirer host and BIN service, whose printed lines serve as
 * logs of what each received. MonerisStandIns starts all of them once as an xUnit class fixture,
 * so every test shares the same processes and sees their logs grow across earlier tests. Each test
 * sends an initialization and then requests on a numbered lane through Run, checks the JSON
 * replies, and then checks the frames a process logged. Tests that read a log take its current
 * length first and then look only at lines after it, because earlier tests have already written to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>A stand-in program run under Mono whose output lines are kept (its log of what it received).</summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Owned Mono process; it is killed in Dispose if it is still running.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Every non-null stdout line in arrival order. Output events come on another thread, so
        /// every read and write takes a lock on this list.
        /// </summary>
        readonly List<string> lines = new List<string>();

        /// <summary>
        /// The process must print at least one line before the constructor returns. Tests read that
        /// first line to learn a listening port or pty path.
        /// </summary>
        public StandIn(string name, string args, string preload = null)
        {
            // The executable path is built from the name, so "Pospad" runs
            // stubs/Pospad/bin/Debug/net48/Pospad.exe with the tests folder as its working
            // directory. The preload path is passed on, and may be null.
            process = TestSupport.StartMono(TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe"), args, TestSupport.RepoPath("tests"), true, preload);
            // The handler is added before BeginOutputReadLine so that the first line is not
            // missed.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Waits up to 20000 ms for the first output line and fails the fixture with the
            // program's name if none arrives.
            Assert.True(SpinWait.SpinUntil(() => Lines.Count > 0, 20000), name + " did not start");
        }

        /// <summary>
        /// Returns a copy taken under the lock, so a caller can index or search it while new lines
        /// keep arriving.
        /// </summary>
        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        public void Dispose()
        {
            // The HasExited check keeps Kill from being called on a process that has already
            // exited.
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }
    }

    /// <summary>One MiriRen (with the pty shim, for the serial terminal) and the Moneris stand-ins, started once.</summary>
    public sealed class MonerisStandIns : IDisposable
    {
        /// <summary>
        /// The gateway gets the libptyioctl.so path, which the fixture summary calls the pty shim
        /// for the serial terminal. Ports come from FreePort while the fields are initialized,
        /// before the constructor body starts the processes that use them.
        /// </summary>
        public readonly MiriRenGateway Gateway = new MiriRenGateway(false, TestSupport.RepoPath("stubs", "Pinpad", "bin", "libptyioctl.so"));
        public readonly int PospadPort = TestSupport.FreePort();
        public readonly StandIn Pospad;
        public readonly int CloudPort = TestSupport.FreePort();
        public readonly StandIn Cloud;
        /// <summary>
        /// The serial terminal gets no port. Its first output line is a /dev/pts path, which the
        /// serial test parses.
        /// </summary>
        public readonly StandIn SerialPospad;
        public readonly int HostPort = TestSupport.FreePort();
        public readonly StandIn Host;
        public readonly int BinPort = TestSupport.FreePort();
        public readonly StandIn Bins;

        public MonerisStandIns()
        {
            // merchant=M100 terminal=T200 go to the process only. The TCP tests initialize with
            // M900/T900, and those are the values that appear in the frames they check.
            Pospad = new StandIn("Pospad", "tcp " + PospadPort + " merchant=M100 terminal=T200");
            // The pfx path is quoted so that a folder with spaces stays a single argument, and
            // "test" follows it. Cloud and Host both get this prefix.
            string pfx = "\"" + System.IO.Path.Combine(TestSupport.TlsFolder(), "localhost.pfx") + "\" test ";
            // store7, token7 and P4007 match the CloudInit defaults. Passing another token or
            // terminal to CloudInit is how the tests get the wrong-token and unpaired cases.
            Cloud = new StandIn("MonerisCloud", CloudPort + " " + pfx + "store7 token7 P4007");
            SerialPospad = new StandIn("Pospad", "serial merchant=M300 terminal=T400");
            // M300 matches the merchant of SerialPospad. The serial test sees that merchant and
            // terminal T400 in the host's log, even though its initialization names neither.
            Host = new StandIn("MonerisHost", HostPort + " " + pfx + "M300");
            // bintoken7 and 2207 match the BIN_Token and BIN_Licence of the BIN refresh request.
            // The prefixes 4512 and 5413 show up again in the range frames that test expects.
            Bins = new StandIn("BinService", BinPort + " bintoken7 2207 4512,5413");
        }

        public void Dispose()
        {
            // The processes are disposed before the gateway that talks to them.
            foreach (var standIn in new[] { Pospad, Cloud, SerialPospad, Host, Bins })
                standIn.Dispose();
            Gateway.Dispose();
        }
    }

    public class MiriRenMonerisTests : IClassFixture<MonerisStandIns>
    {
        /// <summary>
        /// Shared fixture. Its logs already hold the lines of every test that ran before this one.
        /// </summary>
        readonly MonerisStandIns s;

        public MiriRenMonerisTests(MonerisStandIns standIns) { s = standIns; }

        string P400Init(int language, int port, int model = 16) =>
            "{\"TransactionType\": 20, \"Acquirer\": 4, \"Language\": " + language + ", \"LogPath\": \"" + s.Gateway.LogPath("moneris") +
            "\", \"DeviceModel\": " + model + ", \"CommunicationType\": 1, \"IpAddress\": \"127.0.0.1\", \"NoPort\": " + port +
            ", \"NoDevice\": \"T900\", \"NoMerchant\": \"M900\", \"Timeout\": 5000, \"PrintOnPOS\": 1}";

        /// <summary>Initialization then the requests on a lane; the replies of the requests.</summary>
        List<JObject> Run(int lane, string init, params string[] requests)
        {
            // The initialization goes first and the requests follow in order on one lane, so
            // settings made by earlier requests apply to later ones.
            var output = s.Gateway.Pos(lane, new[] { init }.Concat(requests).ToArray());
            // The second output entry is the initialization's reply. It must have Result 1, or the
            // test fails here before any request reply is checked.
            Assert.Equal(1, (int)MiriRenGateway.Reply(output[1])["Result"]);
            // Returns the replies from the third entry on, one per request. For example, with
            // requests A and B, element 0 is A's reply and element 1 is B's.
            return output.Skip(2).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>
        /// Takes each entry of the receipt's Lines array and trims its Text, so padded receipt text
        /// compares equal to plain strings such as "AMOUNT $12.50".
        /// </summary>
        static List<string> Lines(JToken receipt) => receipt["Lines"].Select(l => ((string)l["Text"]).Trim()).ToList();

        [Theory]
        [InlineData(1, "TRANSACTION COMPLETED")]
        [InlineData(0, "TRANSACTION COMPLETEE")]
        public void P400Tcp_Purchase_IsApprovedWithTheTerminalsReceipts(int language, string message)
        {
            // Amounts are in cents: 1250 appears on the receipt as "AMOUNT $12.50", and NoCheck 42
            // as "INVOICE 42".
            var sale = Run(1, P400Init(language, s.PospadPort), "{\"TransactionType\": 1, \"Amount\": 1250, \"NoCheck\": 42}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
            Assert.Equal(1250, (int)sale["Amount"]);
            Assert.Equal(1250, (int)sale["Total"]);
            Assert.Equal(1, (int)sale["CardBrand"]);
            string auth = (string)sale["NoTransaction"];
            // The authorization returned in NoTransaction is six digits and must appear on the
            // receipt after "AUTH # ".
            Assert.Matches(@"^\d{6}$", auth);
            var customer = Lines(sale["CustomerReceipt"]);
            // The receipt is filtered to lines with these prefixes or the COPY suffix, so other
            // receipt lines may vary. The order of the kept lines must still match exactly.
            Assert.Equal(new[] { "PURCHASE", "AMOUNT $12.50", "INVOICE 42", "AUTH # " + auth, "APPROVED - THANK YOU", "CUSTOMER COPY" },
                customer.Where(l => l.StartsWith("PURCHASE") || l.StartsWith("AMOUNT") || l.StartsWith("INVOICE") || l.StartsWith("AUTH") || l.StartsWith("APPROVED") || l.EndsWith("COPY")));
            Assert.Equal("MERCHANT COPY", Lines(sale["MerchantReceipt"]).Last());
            // The tip configuration (57, tips off) and the reset (97) went before the purchase.
            var log = s.Pospad.Lines;
            // LastIndexOf finds this test's purchase frame even though earlier tests may have sent
            // a frame with the same text.
            int purchase = log.LastIndexOf("<- 00|1250|||||42");
            // The reset must be exactly two log lines before the purchase frame. An extra frame
            // between them would move it and fail this check.
            Assert.Equal("<- 97", log[purchase - 2]);
            // The tip configuration only has to appear somewhere before the purchase, not at a
            // fixed position.
            Assert.Contains("<- 57|0", log.Take(purchase));
        }

        /// <summary>
        /// Builds a cloud initialization with model 14 and the cloud port in CfgAddressA. Token,
        /// terminal and AskForTip are parameters so tests can send a wrong token, an unpaired
        /// terminal or tip prompting.
        /// </summary>
        string CloudInit(int language, string token = "token7", string terminal = "P4007", int askForTip = 0) =>
            "{\"TransactionType\": 20, \"Acquirer\": 4, \"Language\": " + language + ", \"LogPath\": \"" + s.Gateway.LogPath("cloud") +
            "\", \"DeviceModel\": 14, \"CfgAddressA\": \"localhost:" + s.CloudPort + "\", \"Username\": \"store7\", \"Password\": \"" + token +
            "\", \"NoDevice\": \"" + terminal + "\", \"AskForTip\": " + askForTip + ", \"Timeout\": 5000, \"PrintOnPOS\": 1}";

        [Theory]
        [InlineData(1, "SUCCESS")]
        [InlineData(0, "SUCCÈS")]
        public void Cloud_Purchase_IsApprovedWithItsReceiptAndTransactionIds(int language, string message)
        {
            var sale = Run(2, CloudInit(language), "{\"TransactionType\": 1, \"Amount\": 2500, \"NoCheck\": 77}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
            Assert.Equal(2500, (int)sale["Amount"]);
            Assert.Equal(2500, (int)sale["Total"]);
            Assert.Equal("4242", (string)sale["Last4"]);
            // The cloud NoTransaction is "<receipt id>@<trans number>". The receipt id starts with
            // the check number, so NoCheck 77 gives "77-...".
            var ids = ((string)sale["NoTransaction"]).Split('@');
            Assert.StartsWith("77-", ids[0]);
            var customer = Lines(sale["CustomerReceipt"]);
            // The whole customer receipt is compared line for line, including the masked Visa
            // number with last four 4242.
            Assert.Equal(new[] { "TERMINAL P4007", "PURCHASE", "VISA ************4242", "AMOUNT $25.00", "RECEIPT " + ids[0], "TRANS " + ids[1], "APPROVED - THANK YOU", "CUSTOMER COPY" }, customer);
            Assert.Equal("MERCHANT COPY", Lines(sale["MerchantReceipt"]).Last());
        }

        /// <summary>The frames a terminal stand-in received after the given log position.</summary>
        static List<string> Received(StandIn terminal, int from) => terminal.Lines.Skip(from).Where(l => l.StartsWith("<- ")).Select(l => l.Substring(3)).ToList();

        [Fact]
        public void P400Tcp_Refund_IsApproved()
        {
            var refund = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": 2, \"Amount\": 700, \"NoCheck\": 44}").Single();

            Assert.Equal(1, (int)refund["Result"]);
            Assert.Equal(700, (int)refund["Amount"]);
            var lines = Lines(refund["CustomerReceipt"]);
            Assert.Contains("REFUND", lines);
            Assert.Contains("AMOUNT $7.00", lines);
            // The receipt's authorization must equal the NoTransaction returned for the refund.
            Assert.Contains("AUTH # " + (string)refund["NoTransaction"], lines);
        }

        [Fact]
        public void P400Tcp_DeclinedPurchase_IsReportedAsDeclined()
        {
            // This request differs from an approved purchase only in its amount and check number,
            // so the decline depends on them.
            var sale = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": 1, \"Amount\": 5100, \"NoCheck\": 45}").Single();

            Assert.Equal(0, (int)sale["Result"]);
            Assert.Equal("TRANSACTION DECLINED", (string)sale["Message"]);
            // A declined sale returns an empty NoTransaction, and the receipt still prints,
            // showing "DECLINED 051".
            Assert.Equal("", (string)sale["NoTransaction"]);
            Assert.Contains("DECLINED 051", Lines(sale["CustomerReceipt"]));
        }

        [Fact]
        public void P400Tcp_RetryRequested_IsRetriedAndApproved()
        {
            // Log position taken before the sale, so the frame search below ignores earlier tests.
            int from = s.Pospad.Lines.Count;
            var sale = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": 1, \"Amount\": 5151, \"NoCheck\": 46}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal(5151, (int)sale["Amount"]);
            var frames = Received(s.Pospad, from);
            // The frame right after the purchase frame must be "98". IndexOf finds the first copy
            // of that purchase frame after from.
            Assert.Equal("98", frames[frames.IndexOf("00|5151|||||46") + 1]);
        }

        [Fact]
        public void P400Tcp_SaleWithTips_ConfiguresTheTerminalsTipPrompt()
        {
            int from = s.Pospad.Lines.Count;
            var sale = Run(1, P400Init(1, s.PospadPort),
                "{\"TransactionType\": 1, \"Amount\": 3000, \"NoCheck\": 47, \"Tip\": 1, \"TipEntry\": {\"OpenTip\": true, \"Presets\": [{\"Percent\": 15}, {\"Percent\": 20}]}}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            // Only the first 57 frame after from is checked. The presets 15 and 20 from TipEntry
            // appear in it after its leading fields.
            Assert.Equal("57|1|1|1|15|20|0|0|", Received(s.Pospad, from).First(f => f.StartsWith("57")));
        }

        [Theory]
        [InlineData(4, "79", "SUCCESS")]
        [InlineData(19, "97", "SUCCESS")]
        public void P400Tcp_ReprintAndState_AreAnswered(int type, string command, string message)
        {
            int from = s.Pospad.Lines.Count;
            var reply = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": " + type + "}").Single();

            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            // The command must be the last frame the terminal received in this test, not just one
            // of them.
            Assert.Equal(command, Received(s.Pospad, from).Last());
        }

        [Fact]
        public void P400Tcp_ReadCard_ReturnsTheTrack2()
        {
            var read = Run(1, P400Init(0, s.PospadPort), "{\"TransactionType\": 78}").Single();

            Assert.Equal(1, (int)read["Result"]);
            Assert.Equal("SUCCES", (string)read["Message"]);
            // The read-card reply carries the track 2 data from the terminal, and in language 0
            // its message is "SUCCES".
            Assert.Equal("4512000000001234=2912101", (string)read["Track2"]);
        }

        [Theory]
        [InlineData(1, 24, "11", "PURCHASE CORRECTION")]
        [InlineData(2, 29, "12", "REFUND CORRECTION")]
        public void P400Tcp_Correction_VoidsTheOriginalByItsApproval(int original, int correction, string command, string name)
        {
            int from = s.Pospad.Lines.Count;
            // First lane run: the original purchase or refund, whose authorization is kept to name
            // it in the correction.
            var first = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": " + original + ", \"Amount\": 1425, \"NoCheck\": 48}").Single();
            string auth = (string)first["NoTransaction"];
            // Second lane run with the same correction sent twice. The first must void the
            // original, and the second must find it already voided.
            var replies = Run(1, P400Init(1, s.PospadPort),
                "{\"TransactionType\": " + correction + ", \"Amount\": 1425, \"NoCheck\": 48, \"NoTransaction\": \"" + auth + "\"}",
                "{\"TransactionType\": " + correction + ", \"Amount\": 1425, \"NoCheck\": 48, \"NoTransaction\": \"" + auth + "\"}");

            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("TRANSACTION COMPLETED", (string)replies[0]["Message"]);
            Assert.Equal(1425, (int)replies[0]["Amount"]);
            // The correction frame carries the amount, check number and the original's
            // authorization, for example "11|1425|||||48|||" followed by that auth.
            Assert.Contains(command + "|1425|||||48|||" + auth, Received(s.Pospad, from));
            var lines = Lines(replies[0]["CustomerReceipt"]);
            Assert.Contains(name, lines);
            Assert.Contains("AUTH # " + (string)replies[0]["NoTransaction"], lines);
            // The correction gets its own authorization, distinct from the original's.
            Assert.NotEqual(auth, (string)replies[0]["NoTransaction"]);
            // The original is voided: a second correction of it is refused.
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("TRANSACTION DECLINED", (string)replies[1]["Message"]);
        }

        [Fact]
        public void P400Tcp_BatchClose_ReportsTheTotalsOfTheBatch()
        {
            // A batch close (13) comes before the sales, so the close at the end counts only
            // these: purchases 1000 and 2550, and refund 400.
            var sales = Run(1, P400Init(1, s.PospadPort), "{\"TransactionType\": 18}", "{\"TransactionType\": 13}",
                "{\"TransactionType\": 1, \"Amount\": 1000, \"NoCheck\": 49}", "{\"TransactionType\": 1, \"Amount\": 2550, \"NoCheck\": 50}",
                "{\"TransactionType\": 2, \"Amount\": 400, \"NoCheck\": 51}");
            // Corrects the 1000 purchase (sales[2], since replies count only the requests) and
            // then closes the batch.
            var replies = Run(1, P400Init(1, s.PospadPort),
                "{\"TransactionType\": 24, \"Amount\": 1000, \"NoCheck\": 49, \"NoTransaction\": \"" + (string)sales[2]["NoTransaction"] + "\"}", "{\"TransactionType\": 13}");

            Assert.Equal(1, (int)replies[0]["Result"]);
            var close = replies[1];
            Assert.Equal(1, (int)close["Result"]);
            Assert.Equal("SUCCESS", (string)close["Message"]);
            var report = Lines(close["ReportDetail"]);
            Assert.Contains("TERMINAL: T900", report);
            // 1000 + 2550 = 3550 cents, shown as $35.50 over 2 purchases.
            Assert.Contains("PURCHASES          2            $35.50", report);
            Assert.Contains("REFUNDS            1            -$4.00", report);
            Assert.Contains("CORRECTIONS        1           -$10.00", report);
            // 3550 − 400 − 1000 = 2150 cents, giving $21.50 net.
            Assert.Contains("NET TOTAL          0            $21.50", report);
        }

        [Theory]
        [InlineData(18, "90|T900|M900")]
        [InlineData(16, "85|R|localhost|9999|1")]
        public void P400Tcp_InitializationAndCodeDownload_AreSentToTheTerminal(int type, string command)
        {
            int from = s.Pospad.Lines.Count;
            // Adds CfgAddressB and CfgPortB by replacing the single closing brace. The
            // code-download frame must carry localhost and 9999 from them.
            string init = P400Init(0, s.PospadPort).Replace("}", ", \"CfgAddressB\": \"localhost\", \"CfgPortB\": 9999}");
            var reply = Run(1, init, "{\"TransactionType\": " + type + "}").Single();

            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal("TRANSACTION COMPLETEE", (string)reply["Message"]);
            Assert.Contains(command, Received(s.Pospad, from));
        }

        [Fact]
        public void P400Serial_Purchase_RelaysTheHostExchange()
        {
            // The first output line of the serial terminal is its pty path. For example,
            // "/dev/pts/5" gives NoPort 5.
            string pty = s.SerialPospad.Lines[0];
            int port = int.Parse(pty.Substring("/dev/pts/".Length));
            // CommunicationType 0 with the pty number as NoPort, and the host's address and port
            // in CfgAddressA/CfgPortA.
            string init = "{\"TransactionType\": 20, \"Acquirer\": 4, \"Language\": 1, \"LogPath\": \"" + s.Gateway.LogPath("serial") +
                "\", \"DeviceModel\": 16, \"CommunicationType\": 0, \"NoPort\": " + port + ", \"CfgAddressA\": \"localhost\", \"CfgPortA\": " + s.HostPort +
                ", \"Timeout\": 5000, \"PrintOnPOS\": 1}";
            var sale = Run(3, init, "{\"TransactionType\": 1, \"Amount\": 3300, \"NoCheck\": 55}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal("TRANSACTION COMPLETED", (string)sale["Message"]);
            Assert.Equal(3300, (int)sale["Amount"]);
            // The approval is the host's: the terminal's host data went to it and its answer came back.
            var host = s.Host.Lines;
            // The host receives merchant M300 and terminal T400, which come from the terminal
            // process's arguments, since this initialization names neither.
            Assert.Contains("<- 00|M300|T400|3300|", host);
            // The line right after the host's request must be its answer, "-> 000|" plus the
            // authorization that the sale reply returns.
            Assert.Equal("-> 000|" + (string)sale["NoTransaction"], host[host.IndexOf("<- 00|M300|T400|3300|") + 1]);
            Assert.Contains("AUTH # " + (string)sale["NoTransaction"], Lines(sale["CustomerReceipt"]));
        }

        [Fact]
        public void P400_BinRefresh_LoadsTheServicesRangesOnRequestAndOnInitializationRequests()
        {
            string bins = "{\"TransactionType\": 106, \"BIN_Host\": \"127.0.0.1:" + s.BinPort + "\", \"BIN_Token\": \"bintoken7\", \"BIN_Licence\": 2207, \"BIN_Secure\": 0, \"BIN_Timeout\": 5}";
            // The two range frames expected after initialization, one per prefix the BIN service
            // was started with (4512 and 5413).
            string[] loaded = { "77|A|45120000000|45129999999", "77|A|54130000000|54139999999" };
            int from = s.Pospad.Lines.Count;
            // Two extra terminals started as uninitialized, each on its own free port. Both are
            // disposed when the test ends, even if it fails.
            using (var asksInit = new StandIn("Pospad", "tcp " + TestSupport.FreePort() + " uninitialized"))
            using (var needsReinit = new StandIn("Pospad", "tcp " + TestSupport.FreePort() + " uninitialized"))
            {
                // Each TCP terminal's first line ends with ":<port>", and the last colon-separated
                // part is parsed as the port.
                int port052 = int.Parse(asksInit.Lines[0].Split(':').Last()), port160 = int.Parse(needsReinit.Lines[0].Split(':').Last());
                // One lane run that switches terminals by re-initializing midway. The replies are:
                // 0 the refresh, 1 and 3 the later initializations, 2 the sale and 4 the refund.
                var replies = Run(4, P400Init(1, s.PospadPort), bins,
                    P400Init(1, port052), "{\"TransactionType\": 1, \"Amount\": 1800, \"NoCheck\": 61}",
                    P400Init(1, port160), "{\"TransactionType\": 2, \"Amount\": 900, \"NoCheck\": 62}");

                // The refresh asked for: initialization (90), then each range of the service.
                Assert.Equal("SUCCESS", (string)replies[0]["Message"]);
                // On the fixture's terminal the refresh must send initialization and then exactly
                // the two ranges, in order, starting at the first 90 frame after from.
                Assert.Equal(new[] { "90|T900|M900" }.Concat(loaded), Received(s.Pospad, from).SkipWhile(f => !f.StartsWith("90")).Take(3));
                // 052 to the tip configuration before a sale: initialization and the ranges, then the sale.
                Assert.Equal(1, (int)replies[2]["Result"]);
                Assert.Equal(1800, (int)replies[2]["Amount"]);
                // asksInit's log is read from position 0 because this test started the process.
                Assert.Equal(new[] { "90|T900|M900" }.Concat(loaded), Received(asksInit, 0).SkipWhile(f => !f.StartsWith("90")).Take(3));
                // 160 to a refund: the dispatcher's MagstripeBin retry, then the refund again.
                Assert.Equal(1, (int)replies[4]["Result"]);
                Assert.Equal(900, (int)replies[4]["Amount"]);
                // After initialization and the ranges, the refund is sent again as "04|900|||||62"
                // following 44 and 97. Take(6) checks these six frames in order.
                Assert.Equal(new[] { "90|T900|M900" }.Concat(loaded).Concat(new[] { "44", "97", "04|900|||||62" }), Received(needsReinit, 0).SkipWhile(f => !f.StartsWith("90")).Take(6));
            }
        }

        [Fact]
        public void Ipp320_Sale_ConfiguresTipAndCashbackThenSells()
        {
            int from = s.Pospad.Lines.Count;
            // Model 9 selects the Ipp320 path on the same TCP terminal. OpenTip is set without
            // presets.
            var sale = Run(5, P400Init(1, s.PospadPort, 9), "{\"TransactionType\": 1, \"Amount\": 2100, \"NoCheck\": 71, \"Tip\": 1, \"TipEntry\": {\"OpenTip\": true}}").Single();

            // Every "44" frame is filtered out. The rest must be exactly these three frames in
            // this order, so any extra frame fails the test.
            Assert.Equal(new[] { "87|TH", "87|CD", "00|2100|||||71" }, Received(s.Pospad, from).Where(f => f != "44"));
            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal("SUCCESS", (string)sale["Message"]);
            Assert.Equal(2100, (int)sale["Amount"]);
            var lines = Lines(sale["CustomerReceipt"]);
            Assert.Contains("AUTH#: " + (string)sale["NoTransaction"], lines);
            Assert.Contains("PURCHASE", lines);
        }

        [Theory]
        [InlineData(1, "TRANSACTION DECLINED")]
        [InlineData(0, "TRANSACTION REFUSEE")]
        public void Ipp320_DeclinedSale_IsReportedAsDeclined(int language, string message)
        {
            var sale = Run(5, P400Init(language, s.PospadPort, 9), "{\"TransactionType\": 1, \"Amount\": 5100, \"NoCheck\": 73}").Single();

            Assert.Equal(0, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
        }

        [Fact]
        public void Ipp320_ReinitializationRequired_IsAnsweredWithAMagstripeBinInitialization()
        {
            using (var terminal = new StandIn("Pospad", "tcp " + TestSupport.FreePort() + " uninitialized"))
            {
                // The terminal starts uninitialized, so the sale is followed by initialization
                // (90|T900|M900).
                var sale = Run(5, P400Init(1, int.Parse(terminal.Lines[0].Split(':').Last()), 9), "{\"TransactionType\": 1, \"Amount\": 2200, \"NoCheck\": 72}").Single();

                // This sale without tips sends "87|TF" where the tipped sale sent "87|TH". The
                // rest of the sequence is fixed.
                Assert.Equal(new[] { "87|TF", "87|CD", "00|2200|||||72", "90|T900|M900" }, Received(terminal, 0).Where(f => f != "44"));
                // The reply still reports the sale's TransactionType 1.
                Assert.Equal(1, (int)sale["TransactionType"]);
            }
        }

        [Fact]
        public void Cloud_RefundThenDiagnostic_KeepTheLanesLanguage()
        {
            var replies = Run(2, CloudInit(1), "{\"TransactionType\": 2, \"Amount\": 1575, \"NoCheck\": 80}", "{\"TransactionType\": 19}");

            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[0]["Message"]);
            Assert.Equal(1575, (int)replies[0]["Amount"]);
            var lines = Lines(replies[0]["CustomerReceipt"]);
            Assert.Contains("REFUND", lines);
            Assert.Contains("AMOUNT $15.75", lines);
            // The refund receipt's TRANS line holds the part of NoTransaction after '@'.
            Assert.Contains("TRANS " + ((string)replies[0]["NoTransaction"]).Split('@')[1], lines);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[1]["Message"]);
            // getBinRanges may appear anywhere in the shared cloud log, so a request from an
            // earlier test also satisfies this.
            Assert.Contains(s.Cloud.Lines, l => l.Contains("\"txnType\": \"getBinRanges\""));
        }

        [Theory]
        [InlineData("token7", 5100, "TRANSACTION DECLINED")]
        [InlineData("wrong", 2500, "INVALID REQUEST VALUE")]
        public void Cloud_DeclineAndWrongApiToken_AreReported(string token, int amount, string message)
        {
            // With token7, amount 5100 is declined. With the wrong token, the normally approved
            // 2500 gets "INVALID REQUEST VALUE".
            var sale = Run(2, CloudInit(1, token), "{\"TransactionType\": 1, \"Amount\": " + amount + ", \"NoCheck\": 81}").Single();

            Assert.Equal(0, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
        }

        [Fact]
        public void Cloud_PurchaseCorrection_VoidsTheSaleByItsIds()
        {
            var sale = Run(2, CloudInit(1), "{\"TransactionType\": 1, \"Amount\": 1890, \"NoCheck\": 82}").Single();
            string ids = (string)sale["NoTransaction"];
            string correction = "{\"TransactionType\": 24, \"Amount\": 1890, \"NoCheck\": 82, \"NoTransaction\": \"" + ids + "\"}";
            // The same correction is sent twice in one lane run. The first voids the sale, and the
            // second is refused.
            var replies = Run(2, CloudInit(1), correction, correction);

            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[0]["Message"]);
            Assert.Equal(1890, (int)replies[0]["Amount"]);
            var lines = Lines(replies[0]["CustomerReceipt"]);
            // The cloud receipt prints the name with no space, unlike the "PURCHASE CORRECTION" of
            // the TCP terminal.
            Assert.Contains("PURCHASECORRECTION", lines);
            Assert.Contains("RECEIPT " + ids.Split('@')[0], lines);
            // The cloud log shows the correction sent with the sale's trans number (the part after
            // '@') as txnNumber.
            Assert.Contains(s.Cloud.Lines, l => l.Contains("\"txnNumber\": \"" + ids.Split('@')[1] + "\""));
            // The sale is voided: a second correction of it is refused.
            Assert.Equal(0, (int)replies[1]["Result"]);
        }

        [Fact]
        public void Cloud_BatchClose_ReportsTheTotalsOfTheBatch()
        {
            // The leading close empties the batch first, so the final report counts 1200 and 805
            // in purchases and 300 in refunds.
            var sales = Run(2, CloudInit(1), "{\"TransactionType\": 13}",
                "{\"TransactionType\": 1, \"Amount\": 1200, \"NoCheck\": 83}", "{\"TransactionType\": 1, \"Amount\": 805, \"NoCheck\": 84}",
                "{\"TransactionType\": 2, \"Amount\": 300, \"NoCheck\": 85}");
            var replies = Run(2, CloudInit(1),
                "{\"TransactionType\": 24, \"Amount\": 1200, \"NoCheck\": 83, \"NoTransaction\": \"" + (string)sales[1]["NoTransaction"] + "\"}", "{\"TransactionType\": 13}");

            Assert.Equal(1, (int)replies[0]["Result"]);
            var close = replies[1];
            Assert.Equal(1, (int)close["Result"]);
            Assert.Equal("SUCCESS", (string)close["Message"]);
            var report = Lines(close["ReportDetail"]);
            Assert.Contains("TERMINAL: P4007", report);
            // 1200 + 805 = 2005 cents, shown as $20.05.
            Assert.Contains("PURCHASES          2            $20.05", report);
            Assert.Contains("REFUNDS            1            -$3.00", report);
            Assert.Contains("CORRECTIONS        1           -$12.00", report);
            // Net total 2005 − 300 − 1200 = 505 cents, which is $5.05.
            Assert.Contains("NET TOTAL       0004             $5.05", report);
        }

        [Fact]
        public void Cloud_Initialization_SetsTheTipPrompt()
        {
            int from = s.Cloud.Lines.Count;
            // Language 0 and AskForTip 1 with an initialization request. The French "SUCCÈS" is
            // the expected message.
            var reply = Run(2, CloudInit(0, askForTip: 1), "{\"TransactionType\": 18}").Single();

            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal("SUCCÈS", (string)reply["Message"]);
            var log = s.Cloud.Lines.Skip(from).ToList();
            Assert.Contains(log, l => l.Contains("\"txnType\": \"initialization\""));
            // The cloud must log exactly this tip settings line. The percentages 10, 15 and 18 are
            // not sent by the request, which only sets AskForTip.
            Assert.Contains("tip settings: {\"enableTip\":\"1\",\"displayPercentageSelection\":\"1\",\"displayAmountSelection\":\"1\",\"predefinedPercentage1\":\"10\",\"predefinedPercentage2\":\"15\",\"predefinedPercentage3\":\"18\"}", log);
        }

        [Fact]
        public void Cloud_PairAndUnpair_OpenAndCloseTheTerminalToSales()
        {
            string sale = "{\"TransactionType\": 1, \"Amount\": 650, \"NoCheck\": 86}";
            // Terminal P4008 is not the one the cloud was started with. The same sale is tried
            // before pairing, after pairing with PAIR-4008 and after unpairing.
            var replies = Run(2, CloudInit(1, terminal: "P4008"), sale, "{\"TransactionType\": 76, \"Token\": \"PAIR-4008\"}", sale,
                "{\"TransactionType\": 77}", sale);

            // Before pairing, the sale fails with "UNABLE TO LOCATE PINPAD".
            Assert.Equal(0, (int)replies[0]["Result"]);
            Assert.Equal("UNABLE TO LOCATE PINPAD", (string)replies[0]["Message"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[1]["Message"]);
            Assert.Equal(1, (int)replies[2]["Result"]);
            Assert.Equal(650, (int)replies[2]["Amount"]);
            Assert.Equal(1, (int)replies[3]["Result"]);
            // After unpairing (77), the same sale fails again.
            Assert.Equal(0, (int)replies[4]["Result"]);
            // The pairing token must reach the cloud in the pairingToken field.
            Assert.Contains(s.Cloud.Lines, l => l.Contains("\"pairingToken\": \"PAIR-4008\""));
        }
    }
}
