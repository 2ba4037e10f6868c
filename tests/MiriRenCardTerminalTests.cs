/*
 * Runs card transactions through the gateway's POS lanes against external terminal processes and
 * in-process pinpads, then checks the replies and the receipt text. CardTerminals starts six
 * programs from the stubs folder under Mono and waits until each one's port accepts a connection;
 * it also creates two TcpPinpad listeners. xUnit builds CardTerminals once and hands it, with the
 * shared MiriRenGateway, to MiriRenCardTerminalTests. Each test builds JSON requests with Init and
 * Tx, sends them in order on one lane through Session, and gets one reply per request. Init comes
 * first in every session, because only it carries the terminal's address and port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Pinpad;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The stand-in terminals, started once for the class: the SPSI terminal for Elavon / Global
    /// Payments CA / Chase and for Moneris DX8000, the Heartland SIP terminal, and the length-prefixed
    /// pinpad First Data speaks to (in-process, so its requests can be read). The tests that close a batch
    /// have terminals of their own, so their reports hold only their own transactions.
    /// </summary>
    public sealed class CardTerminals : IDisposable
    {
        /// <summary>
        /// Ports for the three terminals that don't close a batch. The constructor passes each port
        /// to its process on the command line, and field initializers run before the constructor
        /// body, so every value is set before Start uses it.
        /// </summary>
        public readonly int Elavon = TestSupport.FreePort(), Moneris = TestSupport.FreePort(), Heartland = TestSupport.FreePort();
        /// <summary>
        /// In-process pinpads created with 0. Tests read the port each one listens on through Port
        /// and what it received through Requests, which keeps growing across every test that shares
        /// the instance.
        /// </summary>
        public readonly TcpPinpad FirstData = new TcpPinpad(0), FirstDataBatch = new TcpPinpad(0);
        /// <summary>
        /// Separate ports for the batch-closing tests, so a settlement report counts only the
        /// transactions those tests made and none of the sales from the other tests.
        /// </summary>
        public readonly int ElavonBatch = TestSupport.FreePort(), MonerisBatch = TestSupport.FreePort(), HeartlandBatch = TestSupport.FreePort();
        /// <summary>
        /// Every process that Start launched, kept so that Dispose can stop it. A process is added
        /// before its port is polled, so it is in the list even if it never began accepting
        /// connections.
        /// </summary>
        readonly List<Process> processes = new List<Process>();

        /// <summary>
        /// Starts the six terminal programs one after another, and each call blocks until its port
        /// answers. The SPSI program takes a mode word before the port; the SIP program takes the
        /// port alone.
        /// </summary>
        public CardTerminals()
        {
            Start("SpsiTerminal", "elavon " + Elavon, Elavon);
            Start("SpsiTerminal", "moneris " + Moneris, Moneris);
            Start("SipTerminal", Heartland.ToString(), Heartland);
            Start("SpsiTerminal", "elavon " + ElavonBatch, ElavonBatch);
            Start("SpsiTerminal", "moneris " + MonerisBatch, MonerisBatch);
            Start("SipTerminal", HeartlandBatch.ToString(), HeartlandBatch);
        }

        void Start(string name, string args, int port)
        {
            // The executable is the Debug net48 build under stubs/name, run through Mono with the
            // system temp folder as its working directory.
            var p = TestSupport.StartMono(TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe"), args, System.IO.Path.GetTempPath(), true);
            // The empty handler together with BeginOutputReadLine keeps reading and discarding the
            // child's standard output, so a full output pipe can't stall the terminal while the
            // tests run.
            p.OutputDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            processes.Add(p);
            var until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until)
            {
                // A successful connection is disposed at once; it only proves the listener is up.
                // A SocketException means nothing is listening yet, so the loop sleeps and tries
                // again.
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Disposes both pinpads first. Then it kills each terminal process that is still running
        /// and waits up to 5 s for each one; a process that has already exited is only waited on.
        /// </summary>
        public void Dispose()
        {
            FirstData.Dispose();
            FirstDataBatch.Dispose();
            foreach (var p in processes)
            {
                if (!p.HasExited) p.Kill();
                p.WaitForExit(5000);
            }
        }
    }

    /// <summary>
    /// Card sales on the SPSI, length-prefixed and SIP terminals, run as the POS runs them: the
    /// Initialization (20) with the terminal's address, then the transactions, replies read from the lane.
    /// </summary>
    public class MiriRenCardTerminalTests : IClassFixture<MiriRenGateway>, IClassFixture<CardTerminals>
    {
        readonly MiriRenGateway gateway;
        readonly CardTerminals terminals;

        public MiriRenCardTerminalTests(MiriRenGateway gateway, CardTerminals terminals)
        {
            this.gateway = gateway;
            this.terminals = terminals;
        }

        /// <summary>
        /// Builds the Initialization request that opens a lane on one terminal. Acquirer and
        /// DeviceModel select the terminal path, IpAddress and NoPort name the terminal, and
        /// Timeout is in milliseconds (3000 by default). Every lane logs under the gateway's cards
        /// folder with merchant M77. Example: Init(7, 8, p, 1) asks for acquirer 7, model 8 and
        /// port p, with the English texts.
        /// </summary>
        string Init(int acquirer, int model, int port, int language, int timeout = 3000) =>
            "{\"TransactionType\": 20, \"Acquirer\": " + acquirer + ", \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("cards") +
            "\", \"DeviceModel\": " + model + ", \"CommunicationType\": 1, \"IpAddress\": \"127.0.0.1\", \"NoPort\": " + port +
            ", \"Timeout\": " + timeout + ", \"PrintOnPOS\": 1, \"NoMerchant\": \"M77\"}";

        /// <summary>
        /// Builds a transaction request. Amount is in cents, NoCheck is the check or invoice
        /// number, and NoTransaction is the reference of an earlier transaction when one is being
        /// voided. Tx(1, 1250, 42) sends 12.50 on check 42. Tx(13) sends zeros and an empty
        /// reference.
        /// </summary>
        static string Tx(int type, int amount = 0, int check = 0, string reference = "") =>
            "{\"TransactionType\": " + type + ", \"Amount\": " + amount + ", \"NoCheck\": " + check + ", \"NoTransaction\": \"" + reference + "\"}";

        /// <summary>The replies of a lane session, one per request.</summary>
        List<JObject> Session(int lane, params string[] requests)
        {
            // The gateway returns one more output item than there are requests. The first item is
            // skipped and the rest are parsed as replies, so r[0] answers the Initialization and
            // r[i] answers the i-th transaction after it.
            var output = gateway.Pos(lane, requests);
            Assert.Equal(requests.Length + 1, output.Count);
            return output.Skip(1).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>
        /// Flattens a receipt's Lines array into one string: each line's Text is trimmed and the
        /// lines are joined with newlines, so assertions can match across lines, as in REFUND
        /// followed by DUPLICATE. Only the ends are trimmed, so a padded line keeps its inner
        /// spaces, which the SIP column checks depend on.
        /// </summary>
        static string Lines(JToken receipt) => string.Join("\n", receipt["Lines"].Select(l => ((string)l["Text"]).Trim()));

        /// <summary>
        /// Checks an approval: the echoed type, Result 1, the expected message, and that both
        /// Amount and Total equal the requested amount, so the reply adds nothing on top of it.
        /// </summary>
        static void Approved(JObject reply, int type, int amount, string message)
        {
            Assert.Equal(type, (int)reply["TransactionType"]);
            Assert.Equal(1, (int)reply["Result"]);
            Assert.Equal(message, (string)reply["Message"]);
            Assert.Equal(amount, (int)reply["Amount"]);
            Assert.Equal(amount, (int)reply["Total"]);
        }

        /// <summary>
        /// Each row runs the same session in one POS language: 1 expects the English texts and 0
        /// the French ones, from opening the port, through the receipt labels, to closing it.
        /// </summary>
        [Theory]
        [InlineData(1, "OPEN PORT OK", "SUCCESS", "SALE", "RETURN", "APPR CODE: A", "INVOICE#: 42", "DUPLICATE", "CLOSE PORT OK")]
        [InlineData(0, "OUVERTURE DU PORT OK", "SUCCÈS", "VENTE", "RETOUR", "CODE APPR: A", "FACTURE#: 42", "DUPLICATA", "FERMETURE DU PORT OK")]
        public void Elavon_SaleRefundReprintAndPorts_InThePosLanguage(int language, string open, string success, string sale, string refund, string approval, string invoice, string duplicate, string close)
        {
            // On lane 1: Initialization, a 12.50 sale on check 42, a 5.00 refund on check 43, a
            // reprint, then requests 19 and 21, so r holds six replies in that order.
            var r = Session(1, Init(7, 8, terminals.Elavon, language), Tx(1, 1250, 42), Tx(2, 500, 43), Tx(4), Tx(19), Tx(21));

            Assert.Equal(open, (string)r[0]["Message"]);
            Assert.Equal(1, (int)r[0]["Result"]);
            Approved(r[1], 1, 1250, success);
            // The sale's transaction number must parse as an integer. Later replies are checked
            // against it, because this terminal numbers its transactions consecutively.
            int reference = int.Parse((string)r[1]["NoTransaction"]);
            string receipt = Lines(r[1]["CustomerReceipt"]);
            Assert.Contains(sale + "\n", receipt);
            Assert.Contains("$12.50", receipt);
            // The approval code is A followed by the reference padded to five digits; reference
            // 123 gives APPR CODE: A00123.
            Assert.Contains(approval + reference.ToString("00000"), receipt);
            // The reference is printed padded to eight digits under one of two labels, so a
            // pattern accepts either one; reference 123 gives REF#: 00000123 or NO REF: 00000123.
            Assert.Matches("(REF#|NO REF): " + reference.ToString("00000000"), receipt);
            Assert.Contains(invoice, receipt);
            Assert.Equal(1, (int)r[1]["CardBrand"]);

            Approved(r[2], 2, 500, success);
            // The refund takes the next number after the sale: 123 is followed by 124.
            Assert.Equal((reference + 1).ToString(), (string)r[2]["NoTransaction"]);
            Assert.Contains(refund + "\n", Lines(r[2]["MerchantReceipt"]));
            Assert.Contains("$5.00", Lines(r[2]["MerchantReceipt"]));

            // The reprint is the terminal's last transaction, the refund, marked as a duplicate.
            Approved(r[3], 4, 500, success);
            Assert.Equal((reference + 1).ToString(), (string)r[3]["NoTransaction"]);
            Assert.Contains(refund + "\n" + duplicate, Lines(r[3]["CustomerReceipt"]));

            // Request 19 answers with result 1 and the plain success text; request 21 closes the
            // port and answers with the closing text.
            Assert.Equal(1, (int)r[4]["Result"]);
            Assert.Equal(success, (string)r[4]["Message"]);
            Assert.Equal(close, (string)r[5]["Message"]);
        }

        [Fact]
        public void Elavon_DeclinedSale_ComesBackWithTheTerminalsText()
        {
            // A 51.00 sale is refused on every terminal in these tests. The reply still carries
            // the requested amount, and the receipt carries the terminal's DECLINED line.
            var r = Session(1, Init(7, 8, terminals.Elavon, 1), Tx(1, 5100, 44));

            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.Equal("DECLINED", (string)r[1]["Message"]);
            Assert.Equal(5100, (int)r[1]["Amount"]);
            Assert.Contains("DECLINED", Lines(r[1]["CustomerReceipt"]));
        }

        /// <summary>
        /// Acquirers 5 and 6 share the same SPSI terminal process as acquirer 7, so only the
        /// acquirer echoed in the reply tells them apart.
        /// </summary>
        [Theory]
        [InlineData(5)]
        [InlineData(6)]
        public void GlobalPaymentsAndChase_SaleOnTheSpsiTerminal(int acquirer)
        {
            // Lane 2 with language 1 and a 30.75 sale on check 50.
            var r = Session(2, Init(acquirer, 8, terminals.Elavon, 1), Tx(1, 3075, 50));

            Assert.Equal("OPEN PORT OK", (string)r[0]["Message"]);
            Assert.Equal(acquirer, (int)r[1]["Acquirer"]);
            Approved(r[1], 1, 3075, "SUCCESS");
            Assert.Contains("$30.75", Lines(r[1]["CustomerReceipt"]));
            Assert.Contains("APPR CODE: A" + int.Parse((string)r[1]["NoTransaction"]).ToString("00000"), Lines(r[1]["CustomerReceipt"]));
        }

        [Fact]
        public void MonerisDx8000_PurchaseRefundReprintStateAndDecline()
        {
            // Lane 3 against the terminal started in moneris mode: sale, refund, reprint, request
            // 19, a declined 51.00 sale, then close, for seven replies.
            var r = Session(3, Init(4, 8, terminals.Moneris, 1), Tx(1, 1250, 42), Tx(2, 500, 43), Tx(4), Tx(19), Tx(1, 5100, 44), Tx(21));

            Assert.Equal("OPEN PORT OK", (string)r[0]["Message"]);
            Approved(r[1], 1, 1250, "SUCCESS");
            int reference = int.Parse((string)r[1]["NoTransaction"]);
            string receipt = Lines(r[1]["MerchantReceipt"]);
            Assert.Contains("PURCHASE\n", receipt);
            Assert.Contains("$12.50", receipt);
            Assert.Contains("AUTH#: A" + reference.ToString("00000"), receipt);
            // This receipt prints the reference unpadded after a fixed terminal label, unlike the
            // padded AUTH# code above it.
            Assert.Contains("REFERENCE #: T0000001 " + reference, receipt);

            Approved(r[2], 2, 500, "SUCCESS");
            Assert.Equal((reference + 1).ToString(), (string)r[2]["NoTransaction"]);
            Assert.Contains("REFUND\n", Lines(r[2]["MerchantReceipt"]));

            Approved(r[3], 4, 500, "SUCCESS");
            Assert.Contains("REFUND\nDUPLICATE", Lines(r[3]["MerchantReceipt"]));

            Assert.Equal(1, (int)r[4]["Result"]);
            Assert.Equal("SUCCESS", (string)r[4]["Message"]);

            // The 51.00 sale is refused here too, and request 21 still closes the port afterwards.
            Assert.Equal(0, (int)r[5]["Result"]);
            Assert.Equal("DECLINED", (string)r[5]["Message"]);
            Assert.Equal("CLOSE PORT OK", (string)r[6]["Message"]);
        }
        [Theory]
        [InlineData(1, "OPEN PORT OK", "OPERATION NOT SUPPORTED", "CLOSE PORT OK", "TERMINAL NOT SUPPORTED")]
        [InlineData(0, "OUVERTURE DU PORT OK", "OPERATION NON SUPPORTÉE", "FERMETURE DU PORT OK", "TERMINAL NON SUPPORTÉ")]
        public void Heartland_PortsAndUnsupportedRequests_InThePosLanguage(int language, string open, string operation, string close, string terminal)
        {
            // A reprint (4) reaches the dispatcher's Heartland branch, which has no case for it.
            var r = Session(4, Init(8, 19, terminals.Heartland, language), Tx(4), Tx(21), Init(8, 8, terminals.Heartland, language));

            // After the first Initialization come the reprint, the close, and a second
            // Initialization that differs only in device model: 8 instead of 19.
            Assert.Equal(open, (string)r[0]["Message"]);
            Assert.Equal(1, (int)r[0]["Result"]);
            Assert.Equal(operation, (string)r[1]["Message"]);
            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.Equal(close, (string)r[2]["Message"]);
            Assert.Equal(1, (int)r[2]["Result"]);
            // Only the message is checked for the refused Initialization; model 19 with the same
            // acquirer opened the port above.
            Assert.Equal(terminal, (string)r[3]["Message"]);
        }

        [Fact]
        public void Heartland_SaleRefundCardVerifyAndDecline()
        {
            // Lane 4 on the SIP terminal: a 12.50 sale, a 7.00 refund, request 38, and a 51.00
            // sale that is refused.
            var r = Session(4, Init(8, 19, terminals.Heartland, 1), Tx(1, 1250, 42), Tx(2, 700, 43), Tx(38), Tx(1, 5100, 44));

            Approved(r[1], 1, 1250, "SUCCESS");
            int id = int.Parse((string)r[1]["NoTransaction"]);
            Assert.Equal(1, (int)r[1]["CardBrand"]);
            string receipt = Lines(r[1]["CustomerReceipt"]);
            // The approval code is H followed by the id padded to five digits, right-aligned in a
            // fixed-width column; id 7 gives H00007 after the label's padding. Lines keeps these
            // inner spaces, so the exact count of spaces matters.
            Assert.Contains("APPROVAL:                         H" + id.ToString("00000"), receipt);
            Assert.Contains("TOTAL:                   $12.50", receipt);
            // The check number from the request is printed on the receipt, right-aligned like the
            // other fields.
            Assert.Contains("CHECK #:                              42", receipt);
            Assert.Contains("CUSTOMER COPY", receipt);

            Approved(r[2], 2, 700, "SUCCESS");
            Assert.Equal((id + 1).ToString(), (string)r[2]["NoTransaction"]);
            Assert.Contains("$7.00", Lines(r[2]["MerchantReceipt"]));

            // The card verify, request 38, answers CARD OK with result 1.
            Assert.Equal(1, (int)r[3]["Result"]);
            Assert.Equal("CARD OK", (string)r[3]["Message"]);

            Assert.Equal(0, (int)r[4]["Result"]);
            Assert.Equal("DECLINED", (string)r[4]["Message"]);
        }

        [Fact]
        public void FirstData_PurchaseRefundAndPing()
        {
            // Other tests share this pinpad, so the number of requests already recorded is taken
            // first, and only the requests after it are inspected at the end.
            int before = terminals.FirstData.Requests.Count;
            // A 10 s timeout gives the pinpad time to answer. The session is a 12.50 sale, a 5.00
            // refund and request 19.
            var r = Session(5, Init(2, 8, terminals.FirstData.Port, 1, 10000), Tx(1, 1250, 42), Tx(2, 500, 43), Tx(19));

            Assert.Equal("OPEN PORT OK", (string)r[0]["Message"]);
            // The terminal's approval code is the message and the transaction number.
            string approval = (string)r[1]["NoTransaction"];
            // Approval codes from this pinpad begin with A0, and Approved checks that the same
            // string is also the reply's message.
            Assert.StartsWith("A0", approval);
            Approved(r[1], 1, 1250, approval);
            string receipt = Lines(r[1]["CustomerReceipt"]);
            Assert.Contains("SALE  $12.50", receipt);
            Assert.Contains("APPROVED " + approval, receipt);

            string refund = (string)r[2]["NoTransaction"];
            Approved(r[2], 2, 500, refund);
            Assert.Contains("REFUND  $5.00", Lines(r[2]["MerchantReceipt"]));
            Assert.Equal(1, (int)r[3]["Result"]);

            // Each raw request the pinpad recorded is parsed into fields by PinpadReply.Fields,
            // which are then looked up by lower-case key.
            var sent = terminals.FirstData.Requests.Skip(before).Select(PinpadReply.Fields).ToList();
            // The three lane requests reach the pinpad as sale, refund and ping, in the order they
            // were sent. Amounts travel as cents with no decimal point: 1250 for 12.50.
            Assert.Equal(new[] { "sale", "refund", "ping" }, sent.Select(f => f["transactiontype"]));
            Assert.Equal("1250", sent[0]["baseamount"]);
            Assert.Equal("43", sent[1]["invoicenumber"]);
            // Every request carries the merchant number given in the Initialization.
            Assert.All(sent, f => Assert.Equal("M77", f["merchantid"]));
        }

        [Fact]
        public void FirstData_DeclinedSale_InFrench()
        {
            // Language 0 gives the French opening text and the French refusal, while the receipt
            // keeps the pinpad's DECLINED line with code 51.
            var r = Session(5, Init(2, 8, terminals.FirstData.Port, 0, 10000), Tx(1, 5100, 44));

            Assert.Equal("OUVERTURE DU PORT OK", (string)r[0]["Message"]);
            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.Equal("OPERATION REFUSEE", (string)r[1]["Message"]);
            Assert.Contains("DECLINED 51", Lines(r[1]["CustomerReceipt"]));
        }

        [Fact]
        public void FirstData_SaleNotAnsweredInTime_IsReversedBeforeTheNextSale()
        {
            // With a 1 s timeout the sale runs out (the client first waits 3 s after the Initialization).
            var r = Session(5, Init(2, 8, terminals.FirstData.Port, 1, 1000), Tx(1, 1250, 77),
                Init(2, 8, terminals.FirstData.Port, 1, 10000), Tx(1, 900, 78));

            // The first sale, run under the 1000 ms Initialization, comes back unapproved with
            // Timeout set. The second Initialization restores 10 s, so the 9.00 sale on check 78
            // is approved.
            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.True((bool)r[1]["Timeout"]);
            Assert.Equal("TIMEOUT", (string)r[1]["Message"]);
            Approved(r[3], 1, 900, (string)r[3]["NoTransaction"]);

            // Here all recorded requests are searched, not only those since the test began, and
            // FindLastIndex picks the most recent sale for invoice 77.
            var sent = terminals.FirstData.Requests.Select(PinpadReply.Fields).ToList();
            int sale = sent.FindLastIndex(f => f["transactiontype"] == "sale" && f["invoicenumber"] == "77");
            // Right after that sale, the pinpad must have received a void for the same invoice and
            // only then the sale for invoice 78, so the reversal went out before the next
            // transaction.
            Assert.Equal("void", sent[sale + 1]["transactiontype"]);
            Assert.Equal("77", sent[sale + 1]["invoicenumber"]);
            Assert.Equal("78", sent[sale + 2]["invoicenumber"]);
        }

        [Fact]
        public void Elavon_VoidVoidOfRefundAndCloseBatch()
        {
            // The first session makes a 12.50 sale, a 20.00 sale and a 3.00 refund on the batch
            // terminal; its replies supply the references that the voids will name.
            var first = Session(1, Init(7, 8, terminals.ElavonBatch, 1, 1500), Tx(1, 1250, 61), Tx(1, 2000, 62), Tx(2, 300, 63));
            string sale = (string)first[1]["NoTransaction"], refund = (string)first[3]["NoTransaction"];
            // The voids name the reference of the transaction they cancel; the close batch waits out the 1.5 s timeout.
            var r = Session(1, Init(7, 8, terminals.ElavonBatch, 1, 1500), Tx(24, 0, 61, sale), Tx(29, 0, 63, refund), Tx(24, 0, 61, sale), Tx(13));

            // The second session voids the 12.50 sale, voids the refund, repeats the sale's void,
            // then sends request 13. Each void sends amount 0, so the 12.50 and 3.00 in the
            // replies come from the terminal.
            Approved(r[1], 24, 1250, "SUCCESS");
            int reference = int.Parse((string)r[1]["NoTransaction"]);
            // The void takes the next number after the refund, because the terminal numbers every
            // transaction in one sequence, voids included.
            Assert.Equal(int.Parse(refund) + 1, reference);
            string receipt = Lines(r[1]["CustomerReceipt"]);
            Assert.Contains("VOID SALE\n", receipt);
            Assert.Contains("REF#: " + reference.ToString("00000000"), receipt);
            Assert.Contains("$12.50", receipt);
            Approved(r[2], 29, 300, "SUCCESS");
            Assert.Contains("$3.00", Lines(r[2]["MerchantReceipt"]));
            // Voiding the same sale a second time is refused with result 0.
            Assert.Equal(0, (int)r[3]["Result"]);
            Assert.Equal("ALREADY VOIDED", (string)r[3]["Message"]);

            // What is left in the batch is the 20.00 sale, beside the two voids.
            Assert.Equal(1, (int)r[4]["Result"]);
            Assert.Equal("SUCCESS", (string)r[4]["Message"]);
            string report = Lines(r[4]["ReportDetail"]);
            Assert.Contains("SETTLEMENT RPT", report);
            // The 12.50 sale and the 3.00 refund were voided, so one 20.00 sale is left. VOIDS
            // counts both at -15.50 (12.50 + 3.00). TOTAL counts the sale and the two voids as 3,
            // and its amount is the 20.00 still in the batch.
            Assert.Contains("SALES              1            $20.00\nRETURNS            0             $0.00\nVOIDS              2           -$15.50\nTOTAL              3            $20.00", report);

            // A lane that prints no report still has its settled batch answered as such, not as a timeout.
            var unprinted = Session(1, Init(7, 8, terminals.ElavonBatch, 1, 1500).Replace("\"PrintOnPOS\": 1", "\"PrintOnPOS\": 0"), Tx(13))[1];
            // This close runs on the batch the request above already settled, in a new session
            // whose Initialization differs only in PrintOnPOS.
            Assert.Equal(1, (int)unprinted["Result"]);
        }

        [Fact]
        public void MonerisDx8000_CorrectionsAndBatchClose()
        {
            // Corrections find the transaction by its amount.
            var r = Session(3, Init(4, 8, terminals.MonerisBatch, 1, 1500), Tx(1, 1250, 61), Tx(1, 2000, 62), Tx(2, 300, 63),
                Tx(24, 1250, 61), Tx(29, 300, 63), Tx(24, 1250, 61), Tx(13));

            // The corrections send the original amount and check number but no reference. Tx(24,
            // 1250, 61) corrects the 12.50 sale, Tx(29, 300, 63) corrects the 3.00 refund, and
            // repeating the first correction finds nothing left.
            Approved(r[4], 24, 1250, "SUCCESS");
            int reference = int.Parse((string)r[4]["NoTransaction"]);
            // The correction takes the next number after the refund in r[3], because all
            // transactions share one sequence.
            Assert.Equal(int.Parse((string)r[3]["NoTransaction"]) + 1, reference);
            string receipt = Lines(r[4]["MerchantReceipt"]);
            Assert.Contains("PURCHASE CORRECTION\n", receipt);
            Assert.Contains("AUTH#: A" + reference.ToString("00000"), receipt);
            Assert.Contains("$12.50", receipt);
            Approved(r[5], 29, 300, "SUCCESS");
            Assert.Contains("REFUND CORRECTION\n", Lines(r[5]["MerchantReceipt"]));
            Assert.Contains("$3.00", Lines(r[5]["MerchantReceipt"]));
            Assert.Equal(0, (int)r[6]["Result"]);
            // Once the first correction has taken the 12.50 sale, the second one finds no match
            // and answers RECORD NOT FOUND.
            Assert.Equal("RECORD NOT FOUND", (string)r[6]["Message"]);

            Assert.Equal("SUCCESS", (string)r[7]["Message"]);
            string report = Lines(r[7]["ReportDetail"]);
            // PURCHASES counts both sales (12.50 + 20.00 = 32.50), the refund shows as -3.00, and
            // the two corrections as -15.50. NET TOTAL is 32.50 - 3.00 - 15.50 = 14.00, and its
            // count -1 is 2 - 1 - 2.
            Assert.Contains("PURCHASES          2            $32.50\nREFUNDS            1            -$3.00\nCORRECTIONS        2           -$15.50\nNET TOTAL         -1            $14.00", report);
            Assert.Contains("BATCH # 001 CLOSED", report);
        }

        [Fact]
        public void FirstData_SummarySettlementAndPingWithLog()
        {
            // A separate pinpad keeps these reports free of other tests' sales: a 20.00 sale, then
            // requests 14, 13 and 30, each answered with report text.
            var r = Session(5, Init(2, 8, terminals.FirstDataBatch.Port, 1, 10000), Tx(1, 2000, 64), Tx(14), Tx(13), Tx(30));

            string approval = (string)r[1]["NoTransaction"];
            Approved(r[1], 1, 2000, approval);
            Assert.Equal(1, (int)r[2]["Result"]);
            // The summary (14) and the settlement (13) print the same totals for the single 20.00
            // sale.
            Assert.Equal("SUMMARY\nSALES 1 $20.00\nREFUNDS 0 $0.00\nNET $20.00", Lines(r[2]["ReportDetail"]));
            Assert.Equal(1, (int)r[3]["Result"]);
            Assert.Equal("SETTLEMENT\nSALES 1 $20.00\nREFUNDS 0 $0.00\nNET $20.00", Lines(r[3]["ReportDetail"]));
            // The log names the merchant of the Initialization and the settlement as the last invoice.
            Assert.Equal(1, (int)r[4]["Result"]);
            // The last invoice is derived from the approval code: the digits after the leading A,
            // plus 2. Approval A0100 gives 100 + 2 = 102.
            Assert.Equal("TERMINAL                           LOG\nMERCHANT                           M77\nLAST INVOICE                      " + (int.Parse(approval.Substring(1)) + 2),
                Lines(r[4]["ReportDetail"]));
        }

        [Fact]
        public void Heartland_CreditAuthCompletionVoidResetAndEndOfDay()
        {
            // First session on the batch SIP terminal: a 30.00 authorization on check 46 and a
            // 12.50 sale on check 47, whose ids the second session names.
            var first = Session(4, Init(8, 19, terminals.HeartlandBatch, 1), Tx(5, 3000, 46), Tx(1, 1250, 47));
            Approved(first[1], 5, 3000, "SUCCESS");
            string auth = (string)first[1]["NoTransaction"], sale = (string)first[2]["NoTransaction"];
            // The receipt's title is the terminal's own transaction name, kept in its original
            // case.
            Assert.Contains("CreditAuth\n", Lines(first[1]["CustomerReceipt"]));
            Assert.Contains("APPROVAL:                         H" + int.Parse(auth).ToString("00000"), Lines(first[1]["CustomerReceipt"]));
            Assert.Contains("TOTAL:                   $30.00", Lines(first[1]["CustomerReceipt"]));

            // The completion and the void name the terminal's transaction id; the void prints the amount the POS sends.
            var r = Session(4, Init(8, 19, terminals.HeartlandBatch, 1), Tx(6, 3500, 46, auth), Tx(24, 1250, 47, sale), Tx(18), Tx(13));

            // The completion sends 35.00 against the 30.00 authorization and is approved at 35.00.
            Approved(r[1], 6, 3500, "SUCCESS");
            string receipt = Lines(r[1]["MerchantReceipt"]);
            Assert.Contains("CreditAuthComplete\n", receipt);
            Assert.Contains("APPROVAL:                         H" + int.Parse((string)r[1]["NoTransaction"]).ToString("00000"), receipt);
            Assert.Contains("TOTAL:                   $35.00", receipt);
            // The void sends 12.50 with the sale's id, and both the reply and the receipt show
            // that 12.50.
            Approved(r[2], 24, 1250, "SUCCESS");
            Assert.Contains("Void\n", Lines(r[2]["CustomerReceipt"]));
            Assert.Contains("TOTAL:                   $12.50", Lines(r[2]["CustomerReceipt"]));
            // Request 18 answers SUCCESS with result 1.
            Assert.Equal(1, (int)r[3]["Result"]);
            Assert.Equal("SUCCESS", (string)r[3]["Message"]);

            // End of day: only the completion is left in the batch; the authorization it completed and the voided sale are not.
            Assert.Equal(1, (int)r[4]["Result"]);
            Assert.Equal("BATCH CLOSED", (string)r[4]["Message"]);
            string report = Lines(r[4]["ReportDetail"]);
            // The batch holds one transaction for 35.00, the completion, and it is counted under
            // the SALE summary record. The CREDITAUTH record counts 0.
            Assert.Contains("Batch Trans Count:                     1\nBatch Trans Amount:               $35.00", report);
            Assert.Contains("[SALE Transaction Summary Record]\nCount:                                 1\nTotalAmount:                      $35.00", report);
            Assert.Contains("[CREDITAUTH Transaction Summary Record]\nCount:                                 0", report);
        }
    }
}
