/*
 * Drives MiriRen end to end for four card processors. A class fixture starts stub processes for
 * PayFacto CA, CardConnect and a licence server, and rewrites MiriRen's properties.ini so the
 * plug-in reaches that licence server. The fixture stops them all when it is disposed. Each test
 * builds an init JSON message for one processor, sends it with its requests down a numbered lane
 * through MiriRenGateway.Pos, and checks the JSON replies, the receipt text, the log file named in
 * the init message, or Miriren.ini. Lane 1 is PayFacto CA, 2 CardConnect, 3 PayFacto USA, 4 Global
 * Payments UK and 5 the unsupported-request checks, and stub state such as open batches or voided
 * transactions carries over between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// One MiriRen and the stand-ins of PayFacto CA (HTTPS), CardConnect (terminal + gateway) and the
    /// licence server the EFT_RENLAREX plug-in asks for PayFacto USA; MiriRen's properties.ini points
    /// the plug-in at that licence server. Global Payments UK uses the Concert stand-ins beside MiriRen.
    /// </summary>
    public sealed class PaymentGatewayStandIns : IDisposable
    {
        /// <summary>
        /// The stubs are started with these credentials on their command lines, and the init
        /// builders below send the same values. A test that changes one, such as the password, is
        /// refused by the stub.
        /// </summary>
        public const string PayFactoKey = "PF-KEY-7731", CardConnectAuth = "CC-AUTH-4410", CardConnectUser = "ccuser", CardConnectPassword = "ccpass";
        public readonly MiriRenGateway Gateway = new MiriRenGateway();
        /// <summary>
        /// Each port comes from TestSupport.FreePort when the fixture is built. PayFactoPort and
        /// the two CardConnect ports go into the init messages; LicensePort goes into
        /// properties.ini.
        /// </summary>
        public readonly int PayFactoPort = TestSupport.FreePort(), TerminalPort = TestSupport.FreePort(), CardConnectGatewayPort = TestSupport.FreePort(), LicensePort = TestSupport.FreePort();
        /// <summary>
        /// The three stub processes, which Dispose kills and disposes.
        /// </summary>
        readonly Process[] standIns;

        public PaymentGatewayStandIns()
        {
            string ini = Path.Combine(Gateway.Folder, "properties.ini");
            // Only the line starting with licensePort= is replaced, by licensePort= followed by
            // this fixture's LicensePort. Every other line is written back unchanged.
            File.WriteAllLines(ini, File.ReadAllLines(ini).Select(l => l.StartsWith("licensePort=") ? "licensePort=" + LicensePort : l));
            // PayFacto CA gets its port, localhost.pfx from the TLS folder and the key.
            // CardConnect gets its terminal and gateway ports and the three credentials. The
            // licence server gets its port and STPI_CA.pem from MiriRen's folder, and each path is
            // wrapped in quotes on the command line.
            standIns = new[]
            {
                TestSupport.StartMono(Stub("PayFacto"), PayFactoPort + " \"" + Path.Combine(TestSupport.TlsFolder(), "localhost.pfx") + "\" " + PayFactoKey, Gateway.Folder),
                TestSupport.StartMono(Stub("CardConnect"), TerminalPort + " " + CardConnectGatewayPort + " " + CardConnectAuth + " " + CardConnectUser + " " + CardConnectPassword, Gateway.Folder),
                TestSupport.StartMono(Stub("LicenseServer"), LicensePort + " \"" + Path.Combine(Gateway.Folder, "STPI_CA.pem") + "\"", Gateway.Folder),
            };
            // A fixed two-second wait gives the stubs time to start; nothing here checks that
            // their ports are listening.
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Null until the first RestartMiriRen. After that it holds the MiriRen process that
        /// replaced Gateway.Process, and Dispose kills it along with the stubs.
        /// </summary>
        Process restarted;

        /// <summary>Stops MiriRen and starts it again in its folder: the lanes forget what they kept, Miriren.ini stays.</summary>
        public void RestartMiriRen()
        {
            // A second restart must kill the process the first restart started, not the original
            // one that is already gone.
            Process running = restarted ?? Gateway.Process;
            running.Kill();
            running.WaitForExit(10000);
            // The socket files of lanes 1 to 5 are deleted so the wait below can only see lane 5's
            // file from the new process, not a leftover one.
            for (int lane = 1; lane <= 5; lane++)
                File.Delete(Gateway.SocketPath(lane));
            // Started with no arguments in MiriRen's folder, so it finds the same Miriren.ini the
            // killed process wrote.
            restarted = TestSupport.StartMono(Path.Combine(Gateway.Folder, "MiriRen.exe"), "", Gateway.Folder);
            // Polls every 100 ms for up to 30 seconds until lane 5's socket file exists. On
            // timeout it returns without raising any error.
            for (var until = DateTime.Now.AddSeconds(30); !File.Exists(Gateway.SocketPath(5)) && DateTime.Now < until;)
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Path of a stub's Debug net48 build under the repository's stubs folder, for example
        /// stubs/CardConnect/bin/Debug/net48/CardConnect.exe.
        /// </summary>
        static string Stub(string name) => TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe");

        public void Dispose()
        {
            // restarted is appended and nulls are filtered out, so cleanup works whether or not a
            // test restarted MiriRen.
            foreach (Process p in standIns.Concat(new[] { restarted }).Where(p => p != null))
            {
                // A process that has already exited is only disposed, not killed.
                if (!p.HasExited) p.Kill();
                p.Dispose();
            }
            // The gateway is disposed after the stubs have been stopped.
            Gateway.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture gives every test in this class the same stubs and the same MiriRen, so the
    /// tests share lanes, open batches and stub state.
    /// </summary>
    public class MiriRenPaymentGatewaysTests : IClassFixture<PaymentGatewayStandIns>
    {
        readonly PaymentGatewayStandIns s;
        readonly MiriRenGateway gateway;

        public MiriRenPaymentGatewaysTests(PaymentGatewayStandIns standIns)
        {
            // The fixture is kept for its ports and for RestartMiriRen; gateway is the MiriRen
            // instance the fixture owns.
            s = standIns;
            gateway = standIns.Gateway;
        }

        /// <summary>
        /// Joins the Text of every entry in a receipt's Lines array with newlines, so one assertion
        /// can match anywhere in the receipt.
        /// </summary>
        static string Lines(JToken receipt) => string.Join("\n", receipt["Lines"].Select(l => (string)l["Text"]));

        /// <summary>
        /// Sends init followed by the requests on one lane, and parses every output line after the
        /// first with MiriRenGateway.Reply. Index 0 is init's reply, and index i answers requests[i
        /// - 1].
        /// </summary>
        JObject[] Run(int lane, string init, params string[] requests)
        {
            var output = gateway.Pos(lane, new[] { init }.Concat(requests).ToArray());
            return output.Skip(1).Select(MiriRenGateway.Reply).ToArray();
        }

        /// <summary>
        /// Builds the PayFacto CA init message, aimed at the HTTPS stub on localhost with the
        /// fixture's key. Logging goes to the file given by gateway.LogPath(log), which later
        /// assertions read back.
        /// </summary>
        string PayFactoCA(int language, string log) =>
            "{\"TransactionType\": 20, \"Acquirer\": 13, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath(log) + "\", \"DeviceModel\": 18, \"CfgAddressA\": \"localhost:" + s.PayFactoPort + "\", \"Authorization\": \"" + PaymentGatewayStandIns.PayFactoKey + "\", \"Username\": \"C100\", \"NoMerchant\": \"M200\", \"NoDevice\": \"T300\", \"Timeout\": 5}";

        /// <summary>
        /// Builds the CardConnect init message, with the terminal stub on CfgPortA and the gateway
        /// stub on CfgPortB. The optional authorization and deviceModel let tests send a refused
        /// key or a different model, and AskForTip is set to 1.
        /// </summary>
        string CardConnect(int language, string log, string authorization = PaymentGatewayStandIns.CardConnectAuth, int deviceModel = 20) =>
            "{\"TransactionType\": 20, \"Acquirer\": 12, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath(log) + "\", \"DeviceModel\": " + deviceModel + ", \"CfgAddressA\": \"http://127.0.0.1\", \"CfgPortA\": " + s.TerminalPort + ", \"CfgAddressB\": \"http://127.0.0.1\", \"CfgPortB\": " + s.CardConnectGatewayPort
            + ", \"Authorization\": \"" + authorization + "\", \"Username\": \"" + PaymentGatewayStandIns.CardConnectUser + "\", \"Password\": \"" + PaymentGatewayStandIns.CardConnectPassword + "\", \"NoMerchant\": \"496160873888\", \"NoDevice\": \"C032UQ03960494\", \"AskForTip\": 1, \"Timeout\": 5}";

        /// <summary>
        /// Builds the PayFacto USA init message. An empty authorization is sent as an empty string,
        /// which the token test relies on.
        /// </summary>
        string PayFactoUSA(int language, string log, string authorization = "MERCHANT-TOKEN-1", int deviceModel = 18) =>
            "{\"TransactionType\": 20, \"Acquirer\": 14, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath(log) + "\", \"DeviceModel\": " + deviceModel + ", \"IpAddress\": \"127.0.0.1\", \"Authorization\": \"" + authorization + "\", \"NoMerchant\": \"M77\", \"Timeout\": 5}";

        /// <summary>
        /// Builds the Global Payments UK init message with serial-port settings. Timeout is 5000
        /// here, while the other builders send 5.
        /// </summary>
        string GlobalUK(int language, string log) =>
            "{\"TransactionType\": 20, \"Acquirer\": 1, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath(log) + "\", \"DeviceModel\": 19, \"NoPort\": 3, \"BaudRate\": 9600, \"ByteSize\": 8, \"Parity\": 0, \"StopBits\": 1, \"FlowControl\": 0, \"Timeout\": 5000, \"CurrencyCode\": 826}";

        /// <summary>
        /// Each row is one request type on lane 1 with its amount, in English or French, plus the
        /// exact texts expected back. The amount lines are compared with their exact spacing.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 1250, "SUCCESS", "PURCHASE", "INVOICE NUMBER:", " AMOUNT                   $12.50")]
        [InlineData(5, 1, 2000, "SUCCESS", "PURCHASE", "INVOICE NUMBER:", " AMOUNT                   $20.00")]
        [InlineData(2, 0, 300, "SUCCÈS", "REMBOURSEMENT", "NUMÉRO DE FACTURE:", " MONTANT                   $3.00")]
        public void PayFactoCA_PurchasePreAuthRefund_AreAnsweredByTheGatewayInThePosLanguage(int type, int language, int amount, string message, string title, string invoiceLabel, string amountLine)
        {
            // NoCheck 42 is later found in the receipt as the invoice number, zero-padded to
            // twelve digits: 000000000042.
            var r = Run(1, PayFactoCA(language, "pfca" + type), "{\"TransactionType\": " + type + ", \"Amount\": " + amount + ", \"NoCheck\": 42, \"NoEmployee\": 7}");

            // r[0] is the reply to the init message.
            Assert.Equal(1, (int)r[0]["Result"]);
            var reply = r[1];
            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            Assert.Equal(amount, (int)reply["Amount"]);
            Assert.Equal(amount, (int)reply["Total"]);
            Assert.Matches("^\\d{12}$", (string)reply["NoTransaction"]);
            Assert.Equal("1234", (string)reply["Last4"]);
            Assert.Equal(1, (int)reply["CardBrand"]);
            string merchant = Lines(reply["MerchantReceipt"]);
            Assert.Contains(title, merchant);
            Assert.Contains(amountLine, merchant);
            Assert.Matches(invoiceLabel + " +000000000042", merchant);
            // The receipt shows A followed by the last five of the twelve digits. For example,
            // 000000012345 gives A12345.
            Assert.Contains("A" + ((string)reply["NoTransaction"]).Substring(7), merchant);
            // The batch number of the answer is kept for the lane's pipe, for the next batch close.
            Assert.Contains(gateway.Name + "1=" + ((int)reply["NoBatch"]).ToString("0000"), File.ReadAllText(Path.Combine(gateway.Folder, "Miriren.ini")));
        }

        [Fact]
        public void PayFactoCA_PurchaseOf51_IsDeclinedWithTheGatewayCode()
        {
            // The stub declines this 51.00 purchase; Total still echoes 5100 even though Result is
            // 0.
            var reply = Run(1, PayFactoCA(1, "pfca-decline"), "{\"TransactionType\": 1, \"Amount\": 5100, \"NoCheck\": 43}")[1];

            Assert.Equal(0, (int)reply["Result"]);
            Assert.Equal("DECLINED (51)", (string)reply["Message"]);
            Assert.Equal(5100, (int)reply["Total"]);
            Assert.Contains("NOT APPROVED", Lines(reply["CustomerReceipt"]));
        }

        [Fact]
        public void PayFactoCA_Void_CancelsThePurchaseByItsNumberOnce()
        {
            // The purchase runs in its own session, and its NoTransaction is then quoted in the
            // cancel request.
            var purchase = Run(1, PayFactoCA(1, "pfca-void"), "{\"TransactionType\": 1, \"Amount\": 1500, \"NoCheck\": 61}")[1];
            string cancel = "{\"TransactionType\": 24, \"Amount\": 1500, \"NoCheck\": 61, \"NoTransaction\": \"" + (string)purchase["NoTransaction"] + "\"}";
            // The same cancel is sent twice in a French session, so r[1] is the void and r[2] is
            // the repeat that gets refused.
            var r = Run(1, PayFactoCA(0, "pfca-void"), cancel, cancel);

            Assert.Equal(1, (int)r[1]["Result"]);
            Assert.Equal("SUCCÈS", (string)r[1]["Message"]);
            Assert.Equal(1500, (int)r[1]["Total"]);
            // The void is answered with a transaction number of its own.
            Assert.NotEqual((string)purchase["NoTransaction"], (string)r[1]["NoTransaction"]);
            string merchant = Lines(r[1]["MerchantReceipt"]);
            Assert.Contains("ANNULATION", merchant);
            Assert.Matches("NUMÉRO DE FACTURE: +000000000061", merchant);
            Assert.Equal(0, (int)r[2]["Result"]);
            Assert.Equal("ALREADY VOIDED (12)", (string)r[2]["Message"]);
        }

        [Fact]
        public void PayFactoCA_Completion_IsPostedForTheRequestedAmount()
        {
            // The path is taken before the run so the log written during it can be read
            // afterwards.
            string log = gateway.LogPath("pfca-completion");
            var reply = Run(1, PayFactoCA(1, "pfca-completion"), "{\"TransactionType\": 6, \"Amount\": 800, \"NoCheck\": 62, \"NoTransaction\": \"000000000001\"}")[1];

            // The processor posts the completion and reads nothing back: Result 0 with its default text.
            Assert.Equal(0, (int)reply["Result"]);
            Assert.Equal("SUCCESS", (string)reply["Message"]);
            string text = File.ReadAllText(log);
            // The last PF #1 <- entry must carry check 62 as a twelve-digit InvoiceNumber. The
            // last PF #1 -> entry holds ReturnCode 00 and the amount 800 as a string.
            Assert.Contains("InvoiceNumber=000000000062", text.Substring(text.LastIndexOf("PF #1 <- ")));
            Assert.Contains("\"ReturnCode\":\"00\"", text.Substring(text.LastIndexOf("PF #1 -> ")));
            Assert.Contains("\"Amount\":\"800\"", text.Substring(text.LastIndexOf("PF #1 -> ")));
        }

        [Fact]
        public void PayFactoCA_Recover_AsksTheGatewayForTheLastTransaction()
        {
            string log = gateway.LogPath("pfca-recover");
            // The purchase and the request of type 19 share one session, so r[1] is the purchase
            // whose number must appear in the last PF #1 -> log entry.
            var r = Run(1, PayFactoCA(0, "pfca-recover"), "{\"TransactionType\": 1, \"Amount\": 900, \"NoCheck\": 63}", "{\"TransactionType\": 19}");

            Assert.Equal(0, (int)r[2]["Result"]);
            Assert.Equal("SUCCÈS", (string)r[2]["Message"]);
            string text = File.ReadAllText(log);
            string answer = text.Substring(text.LastIndexOf("PF #1 -> "));
            Assert.Contains("\"TransactionNumber\":\"" + (string)r[1]["NoTransaction"] + "\"", answer);
            Assert.Contains("\"Amount\":\"900\"", answer);
        }

        [Fact]
        public void PayFactoCA_CloseBatch_AfterARestart_ReadsTheBatchNumberBackFromMiriRenIni()
        {
            // Close what the other tests left open; then a purchase and a refund in the new batch.
            Assert.Equal(1, (int)Run(1, PayFactoCA(1, "pfca-close"), "{\"TransactionType\": 1, \"Amount\": 100, \"NoCheck\": 70}", "{\"TransactionType\": 13}")[2]["Result"]);
            // A 10.00 purchase and a 3.00 refund open the batch that the close must total: 10.00 -
            // 3.00 = 7.00.
            var day = Run(1, PayFactoCA(1, "pfca-close"), "{\"TransactionType\": 1, \"Amount\": 1000, \"NoCheck\": 71}", "{\"TransactionType\": 2, \"Amount\": 300, \"NoCheck\": 72}");
            // A batch number such as 7 is formatted as 0007, the form the report and the refusal
            // message print.
            string batch = ((int)day[1]["NoBatch"]).ToString("0000");
            // After the restart, lane 1 has only what Miriren.ini holds to know which batch is
            // open.
            s.RestartMiriRen();

            // Two closes in a fresh session: r[1] closes the batch and r[2] finds it already
            // closed.
            var r = Run(1, PayFactoCA(1, "pfca-close"), "{\"TransactionType\": 13}", "{\"TransactionType\": 13}");

            Assert.Equal(1, (int)r[1]["Result"]);
            Assert.Equal("SUCCESS", (string)r[1]["Message"]);
            string report = Lines(r[1]["MerchantReceipt"]);
            Assert.Contains("CLOSE BATCH", report);
            Assert.Matches("BATCH #: +" + batch, report);
            Assert.Matches("TOTAL: +\\$7\\.00", report);
            // The next close reads the same number again: that batch is closed now.
            Assert.Equal(0, (int)r[2]["Result"]);
            Assert.Equal("BATCH " + batch + " IS NOT OPEN", (string)r[2]["Message"]);
        }

        [Fact]
        public void CardConnect_SaleWithTip_ConnectsAsksTheTipAndCapturesTheTotal()
        {
            // Lane 2 is CardConnect, and r[0] reports that the init message opened the port.
            var r = Run(2, CardConnect(1, "cc-sale"), "{\"TransactionType\": 1, \"Amount\": 1000, \"NoCheck\": 42}");

            Assert.Equal("OPEN PORT OK", (string)r[0]["Message"]);
            var sale = r[1];
            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal("APPROVAL", (string)sale["Message"]);
            Assert.Equal(1000, (int)sale["Amount"]);
            // The 150 tip comes from the terminal stub, not from the request. Total is 1000 + 150
            // = 1150, printed as $1.50 and $11.50.
            Assert.Equal(150, (int)sale["Amount2"]);
            Assert.Equal(1150, (int)sale["Total"]);
            Assert.Matches("^\\d{12}$", (string)sale["NoTransaction"]);
            Assert.Equal(1, (int)sale["CardBrand"]);
            string receipt = Lines(sale["CustomerReceipt"]);
            Assert.Contains("TRANSACTION TYPE: SALE", receipt);
            Assert.Contains("CARD NUMBER: xxxxxxxxxxxx1111", receipt);
            Assert.Contains("SEQUENCE NUMBER: " + (string)sale["NoTransaction"], receipt);
            Assert.Contains("  TIP:                     $1.50", receipt);
            Assert.Contains("  TOTAL:                  $11.50", receipt);
        }

        [Fact]
        public void CardConnect_Refund_ReadsTheCardAndCreditsItsToken_AndTheLaneKeepsItsLanguage()
        {
            // The request of type 98 after the refund checks that the lane still answers in
            // English, the language set by the init message.
            var r = Run(2, CardConnect(1, "cc-refund"), "{\"TransactionType\": 2, \"Amount\": 300, \"NoCheck\": 43}", "{\"TransactionType\": 98}");
            var refund = r[1];

            Assert.Equal(1, (int)refund["Result"]);
            Assert.Equal(300, (int)refund["Amount"]);
            Assert.Equal(300, (int)refund["Total"]);
            string receipt = Lines(refund["MerchantReceipt"]);
            Assert.Contains("TRANSACTION TYPE: REFUND", receipt);
            Assert.Contains("  AMOUNT:                  $3.00", receipt);
            Assert.Equal("OPERATION NOT SUPPORTED", (string)r[2]["Message"]);
        }

        [Fact]
        public void CardConnect_PingAndClosePort_UseTheSessionOfTheConnect()
        {
            // Both requests reuse the session the init message opened; no new init is sent between
            // them.
            var r = Run(2, CardConnect(1, "cc-ping"), "{\"TransactionType\": 19}", "{\"TransactionType\": 21}");

            Assert.Equal(1, (int)r[1]["Result"]);
            Assert.Equal("SUCCESS", (string)r[1]["Message"]);
            Assert.Equal(1, (int)r[2]["Result"]);
            Assert.Equal("CLOSE PORT OK", (string)r[2]["Message"]);
        }

        [Fact]
        public void CardConnect_AuthThenCapture_CapturesTheAuthorisationForTheFinalAmount()
        {
            // The authorisation runs in one session, and its number is reused by the capture in a
            // second session.
            var auth = Run(2, CardConnect(1, "cc-auth-only"), "{\"TransactionType\": 5, \"Amount\": 2000, \"NoCheck\": 61}")[1];

            Assert.Equal(1, (int)auth["Result"]);
            Assert.Equal("APPROVAL", (string)auth["Message"]);
            Assert.Equal(2000, (int)auth["Total"]);
            Assert.Contains("TRANSACTION TYPE: AUTHORIZATION", Lines(auth["CustomerReceipt"]));
            // The capture is for 25.00 against an authorisation of 20.00. The reply keeps the
            // authorisation's transaction number, and Total becomes the captured amount.
            var capture = Run(2, CardConnect(1, "cc-capture"), "{\"TransactionType\": 6, \"Amount\": 2500, \"NoCheck\": 61, \"NoTransaction\": \"" + (string)auth["NoTransaction"] + "\"}")[1];
            Assert.Equal(1, (int)capture["Result"]);
            Assert.Equal(2500, (int)capture["Total"]);
            Assert.Equal((string)auth["NoTransaction"], (string)capture["NoTransaction"]);
            string receipt = Lines(capture["MerchantReceipt"]);
            Assert.Contains("TRANSACTION TYPE: CAPTURE", receipt);
            Assert.Contains("$25.00", receipt);
            // Only a merchant receipt is printed; CustomerReceipt comes back as an empty string.
            Assert.Equal("", (string)capture["CustomerReceipt"]);
        }

        [Fact]
        public void CardConnect_Void_CancelsTheAuthorisationOnce()
        {
            var auth = Run(2, CardConnect(1, "cc-void"), "{\"TransactionType\": 5, \"Amount\": 700, \"NoCheck\": 62}")[1];
            string cancel = "{\"TransactionType\": 24, \"Amount\": 700, \"NoCheck\": 62, \"NoTransaction\": \"" + (string)auth["NoTransaction"] + "\"}";
            // The cancel is sent twice: the first succeeds and the repeat gets TXN NOT FOUND.
            var r = Run(2, CardConnect(1, "cc-void"), cancel, cancel);

            Assert.Equal(1, (int)r[1]["Result"]);
            Assert.Equal(700, (int)r[1]["Total"]);
            Assert.Equal((string)auth["NoTransaction"], (string)r[1]["NoTransaction"]);
            Assert.Contains("TRANSACTION TYPE: VOID", Lines(r[1]["MerchantReceipt"]));
            Assert.Equal(0, (int)r[2]["Result"]);
            Assert.Equal("TXN NOT FOUND", (string)r[2]["Message"]);
        }

        [Fact]
        public void CardConnect_CloseBatch_ReportsTheSettlementOfTheCapturedTransactions()
        {
            // The first close empties the batch of the other tests; the auth of 4.00 is never captured.
            var r = Run(2, CardConnect(1, "cc-close"), "{\"TransactionType\": 13}", "{\"TransactionType\": 1, \"Amount\": 1000, \"NoCheck\": 63}",
                "{\"TransactionType\": 2, \"Amount\": 300, \"NoCheck\": 64}", "{\"TransactionType\": 5, \"Amount\": 400, \"NoCheck\": 65}", "{\"TransactionType\": 13}", "{\"TransactionType\": 13}");

            // The replies are r[1] first close, r[2] sale, r[3] refund, r[4] authorisation, r[5]
            // second close and r[6] third close. The charge total is the sale plus the stub's 1.50
            // tip, 11.50, and the 4.00 authorisation is left out.
            Assert.Equal(1, (int)r[5]["Result"]);
            Assert.Equal("SUCCESS", (string)r[5]["Message"]);
            string report = Lines(r[5]["MerchantReceipt"]);
            Assert.Matches("NO BATCH: \\d+", report);
            Assert.Matches("CHARGE TOTAL: +\\$11\\.50", report);
            Assert.Matches("REFUND TOTAL: +\\$3\\.00", report);
            Assert.Equal(0, (int)r[6]["Result"]);
            Assert.Equal("BATCH ALREADY CLOSED", (string)r[6]["Message"]);
        }

        [Fact]
        public void CardConnect_CloseBatchRefusedByTheGateway_IsACommunicationError()
        {
            // Only the password is replaced in the text of the init message, so every other
            // setting matches the working tests.
            string init = CardConnect(1, "cc-close-refused").Replace("\"Password\": \"" + PaymentGatewayStandIns.CardConnectPassword, "\"Password\": \"wrong");
            var close = Run(2, init, "{\"TransactionType\": 13}")[1];

            Assert.Equal(0, (int)close["Result"]);
            Assert.Equal("COMMUNICATION ERROR", (string)close["Message"]);
        }

        [Theory]
        [InlineData("WRONG", false)]
        [InlineData(PaymentGatewayStandIns.CardConnectAuth, true)]
        public void CardConnect_WrongAuthorizationOrNoTerminal_IsNotConnected(string authorization, bool noTerminal)
        {
            string init = CardConnect(1, "cc-auth", authorization);
            if (noTerminal)
                init = init.Replace("\"CfgPortA\": " + s.TerminalPort, "\"CfgPortA\": " + TestSupport.FreePort());
            var r = Run(2, init, "{\"TransactionType\": 1, \"Amount\": 1000, \"NoCheck\": 44}");

            // Both rows get the same replies: the init reports CANNOT OPEN PORT, and the sale that
            // follows gets COMMUNICATION ERROR with Total 0.
            Assert.Equal(0, (int)r[0]["Result"]);
            Assert.Equal("CANNOT OPEN PORT", (string)r[0]["Message"]);
            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.Equal("COMMUNICATION ERROR", (string)r[1]["Message"]);
            Assert.Equal(0, (int)r[1]["Total"]);
        }

        [Theory]
        [InlineData(1, 1, 1250, "EMVSALE", "TRANSACTION NOT COMPLETED")]
        [InlineData(2, 0, 300, "EMVRETURN", "TRANSACTION NON COMPLETÉE")]
        [InlineData(19, 1, 0, "PING", "TRANSACTION NOT COMPLETED")]
        [InlineData(13, 1, 0, "CLOSEBATCH", "TRANSACTION NOT COMPLETED")]
        public void PayFactoUSA_ReachesThePluginWhoseLicenceIsRefused(int type, int language, int amount, string pluginType, string message)
        {
            string log = "pfusa" + type;
            // Lane 3 is PayFacto USA. NoCheck and NoEmployee are sent in every row, including the
            // zero-amount types.
            var reply = Run(3, PayFactoUSA(language, log), "{\"TransactionType\": " + type + ", \"Amount\": " + amount + ", \"NoCheck\": 42, \"NoEmployee\": 7}")[1];

            Assert.Equal(0, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            // Total may be missing from the reply, so a null Total is read as 0.
            Assert.Equal(amount, (int?)reply["Total"] ?? 0);
            string text = File.ReadAllText(gateway.LogPath(log));
            // Everything below is checked in the last log entry marked STP <- only.
            string sent = text.Substring(text.LastIndexOf("STP <- "));
            Assert.Contains("<type>" + pluginType + "</type>", sent);
            if (amount != 0)
                Assert.Contains("<amount>" + (amount / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "</amount>", sent);
            // ErrorNumber 91 is expected in that same entry for every row.
            Assert.Contains("<ErrorNumber>91</ErrorNumber>", sent);
        }

        [Fact]
        public void PayFactoUSA_WithoutAuthorization_AsksForTheCommunicationToken()
        {
            // With an empty authorization, the request must be stopped before any STP <- entry is
            // logged.
            var reply = Run(3, PayFactoUSA(1, "pfusa-token", ""), "{\"TransactionType\": 1, \"Amount\": 1250, \"NoCheck\": 42}")[1];

            Assert.Equal(0, (int)reply["Result"]);
            Assert.Equal("MISSING COMMUNICATION TOKEN", (string)reply["Message"]);
            Assert.DoesNotContain("STP <- ", File.ReadAllText(gateway.LogPath("pfusa-token")));
        }

        [Theory]
        [InlineData(12, 20, 98, 1, "OPERATION NOT SUPPORTED")]
        [InlineData(12, 20, 4, 0, "OPERATION NON SUPPORTÉE")]
        [InlineData(12, 8, 20, 1, "TERMINAL NOT SUPPORTED")]
        [InlineData(14, 18, 4, 1, "OPERATION NOT SUPPORTED")]
        [InlineData(14, 18, 98, 0, "OPERATION NON SUPPORTÉE")]
        [InlineData(14, 8, 20, 0, "TERMINAL NON SUPPORTÉ")]
        public void CardConnectAndPayFactoUSA_UnsupportedRequests_AreRefusedInThePosLanguage(int acquirer, int deviceModel, int type, int language, string message)
        {
            // Acquirer 12 uses the CardConnect builder and 14 the PayFacto USA builder, each with
            // the row's device model and language.
            string init = acquirer == 12 ? CardConnect(language, "unsupported", deviceModel: deviceModel) : PayFactoUSA(language, "unsupported", deviceModel: deviceModel);
            // Rows with type 20 send only the init message, so the refusal checked is the init's
            // own reply; the other rows add one request for 1000.
            var r = type == 20 ? Run(5, init) : Run(5, init, "{\"TransactionType\": " + type + ", \"Amount\": 1000}");

            // r.Last() is the reply to whichever message was sent last.
            Assert.Equal(0, (int)r.Last()["Result"]);
            Assert.Equal(message, (string)r.Last()["Message"]);
        }

        [Theory]
        [InlineData(1, 1, 1250, "TRANSACTION COMPLETE", "SALE", "AMOUNT       12.50")]
        [InlineData(2, 0, 300, "TRANSACTION COMPLETEE", "REFUND", "AMOUNT       3.00")]
        public void GlobalUK_SaleAndRefund_AreAnsweredByTheTerminal(int type, int language, int amount, string message, string title, string amountLine)
        {
            // Lane 4 is Global Payments UK. The payment and the request of type 4 share one
            // session so that the second can read back the first.
            var r = Run(4, GlobalUK(language, "uk" + type), "{\"TransactionType\": " + type + ", \"Amount\": " + amount + ", \"NoCheck\": 42}", "{\"TransactionType\": 4}");

            Assert.Equal(language == 1 ? "OPEN COM OK" : "OUVERTURE COM OK", (string)r[0]["Message"]);
            var reply = r[1];
            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            Assert.Equal(amount, (int)reply["Amount"]);
            Assert.Equal(amount, (int)reply["Total"]);
            Assert.Equal(1, (int)reply["CardBrand"]);     // the VISA the terminal names
            // This terminal gives four-digit transaction numbers, unlike the twelve digits of
            // PayFacto CA and CardConnect.
            Assert.Matches("^\\d{4}$", (string)reply["NoTransaction"]);
            string receipt = Lines(reply["CustomerReceipt"]);
            Assert.Contains(title, receipt);
            Assert.Contains(amountLine, receipt);
            // NoCheck 42 is printed right after INVOICE# with no padding.
            Assert.Contains("INVOICE#42", receipt);
            // Duplicate: the terminal prints the last payment's receipt again.
            var duplicate = r[2];
            Assert.Equal(1, (int)duplicate["Result"]);
            Assert.Equal((string)reply["NoTransaction"], (string)duplicate["NoTransaction"]);
            Assert.Equal(amount, (int)duplicate["Amount"]);
            Assert.Contains(amountLine, Lines(duplicate["CustomerReceipt"]));
        }

        [Theory]
        [InlineData(1, "READY")]
        [InlineData(0, "PRET")]
        public void GlobalUK_State_ReadsTheTerminalsReadyFlag(int language, string message)
        {
            var reply = Run(4, GlobalUK(language, "uk-state"), "{\"TransactionType\": 19}")[1];

            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
        }

        [Theory]
        [InlineData(98, 1, "TRANSACTION COMPLETE")]
        [InlineData(102, 0, "TRANSACTION COMPLETEE")]
        [InlineData(30, 1, "TRANSACTION COMPLETE")]
        [InlineData(106, 1, "TRANSACTION COMPLETE")]
        [InlineData(96, 1, "TRANSACTION COMPLETE")]
        [InlineData(97, 1, "TRANSACTION COMPLETE")]
        [InlineData(108, 0, "TRANSACTION COMPLETEE")]
        public void GlobalUK_AdministrativeTasks_AreSentToTheTerminal(int type, int language, string message)
        {
            // Each type is sent alone after the init message; only Result and the message in the
            // init's language are checked.
            var reply = Run(4, GlobalUK(language, "uk-admin"), "{\"TransactionType\": " + type + "}")[1];

            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
        }

        [Theory]
        [InlineData(8, 0, "TRANSACTION COMPLETEE", "TRANSACTIONS 0001")]
        [InlineData(14, 1, "XBAL COMPLETED", "TRANSACTIONS 0001")]
        [InlineData(13, 1, "EOD COMPLETED", "TRANSACTIONS 0000")]
        [InlineData(15, 1, "ZBAL COMPLETED", "TRANSACTIONS 0000")]
        public void GlobalUK_Reports_AreFetchedFromTheTerminalAfterTheRequest(int type, int language, string message, string count)
        {
            // EOD first, so the terminal counts only the sale before the report.
            var r = Run(4, GlobalUK(language, "uk-report"), "{\"TransactionType\": 13}", "{\"TransactionType\": 1, \"Amount\": 500, \"NoCheck\": 45}", "{\"TransactionType\": " + type + "}");

            // r[1] is the EOD, r[2] the 5.00 sale and r[3] the report. The expected count, 0001 or
            // 0000, depends on the report type in the row.
            var reply = r[3];
            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            string report = Lines(reply["ReportDetail"]);
            Assert.Contains("STAND-IN TERMINAL", report);
            Assert.Contains(count, report);
        }

        [Fact]
        public void GlobalUK_WithoutTheConcertLibrary_ReportsAMissingDll()
        {
            // The Concert library is moved aside for this test only. The finally block puts it
            // back even when an assertion fails, because the other tests share this folder through
            // the fixture.
            string dll = Path.Combine(gateway.Folder, "ComConcert.dll");
            File.Move(dll, dll + ".away");
            try
            {
                // Only the init message is sent; its reply is the one that reports the missing
                // library.
                var reply = Run(4, GlobalUK(1, "uk-dll"))[0];
                Assert.Equal(0, (int)reply["Result"]);
                Assert.Equal("A DLL IS MISSING", (string)reply["Message"]);
            }
            finally
            {
                File.Move(dll + ".away", dll);
            }
        }
    }
}
