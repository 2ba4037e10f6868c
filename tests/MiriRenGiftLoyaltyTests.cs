/*
 * Runs gift-card and loyalty transactions on four gateway lanes, each test class against its own
 * stub process seeded with cards and balances. The classes share one MiriRenGateway through an
 * xUnit collection, so they run one after another rather than in parallel, and each class has a
 * fixture that launches its stub under Mono on a free port, passing the path of a localhost
 * certificate. A test builds a configuration with its class's helper, sends it and then the
 * transactions on its lane through GiftLoyaltyLane.Session, and checks the replies and receipts. A
 * fixture lives as long as its class, so balances changed by one test carry over to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>One MiriRen shared by the gift-card and loyalty test classes, each on its own lane.</summary>
    [CollectionDefinition("MiriRen gift and loyalty")]
    public class MiriRenGiftLoyaltyCollection : ICollectionFixture<MiriRenGateway> { }

    /// <summary>Stand-ins of stubs/ run under Mono with the run's localhost certificate until the tests end; what they print is kept.</summary>
    public abstract class GiftLoyaltyStandIn : IDisposable
    {
        /// <summary>
        /// Every process Launch started; Dispose stops them together.
        /// </summary>
        readonly List<Process> processes = new List<Process>();
        /// <summary>
        /// Everything the stubs print after their first line. Reader threads append to it and
        /// Printed reads it, and both sides lock on it.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Path of localhost.pfx in the test TLS folder, wrapped in double quotes so that a path
        /// containing spaces stays a single command-line argument.
        /// </summary>
        protected static string Pfx => "\"" + System.IO.Path.Combine(TestSupport.TlsFolder(), "localhost.pfx") + "\"";

        /// <summary>Starts stubs/name/name.exe with the arguments; returns the first line it prints.</summary>
        protected string Launch(string name, string args)
        {
            // Runs with the repository root as the working directory.
            var process = TestSupport.StartMono(TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe"), args, TestSupport.RepoPath(), true);
            processes.Add(process);
            // The first line is read synchronously, before the reader thread starts, so the caller
            // gets it on its own. Launch blocks until the stub prints that line or closes its
            // output, and returns null in the latter case.
            string first = process.StandardOutput.ReadLine();
            // A background thread drains the rest of the output line by line into the shared
            // buffer until the stream ends. Because it is a background thread, it doesn't keep the
            // test run alive.
            new Thread(() =>
            {
                for (string line; (line = process.StandardOutput.ReadLine()) != null; )
                    lock (output) output.AppendLine(line);
            }) { IsBackground = true }.Start();
            return first;
        }

        /// <summary>The GiftLoyalty stand-in in one mode, on a free port.</summary>
        protected int Start(string mode, params string[] args)
        {
            int port = TestSupport.FreePort();
            // The stub receives the mode, the port, the quoted certificate path, then the seed
            // values. If its first line isn't ready, the fixture fails, and so does every test in
            // the class.
            Assert.Equal("ready", Launch("GiftLoyalty", mode + " " + port + " " + Pfx + " " + string.Join(" ", args)));
            return port;
        }

        /// <summary>Whether a stand-in printed the line within a few seconds (it prints what it did).</summary>
        public bool Printed(string line)
        {
            // Polls every 50 ms for up to 5 s. Each pass splits the whole buffer on newlines and
            // compares every line, with any trailing carriage return removed. It returns false
            // only after the deadline.
            for (var until = DateTime.Now.AddSeconds(5); DateTime.Now < until; Thread.Sleep(50))
                lock (output)
                    if (output.ToString().Split('\n').Any(l => l.TrimEnd('\r') == line))
                        return true;
            return false;
        }

        /// <summary>
        /// Kills each stub that is still running and waits up to 5 s for it to exit.
        /// </summary>
        public void Dispose()
        {
            foreach (var process in processes)
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(5000);
            }
        }
    }

    /// <summary>What the gift-card and loyalty tests share: the lane session and the reply's receipt.</summary>
    public abstract class GiftLoyaltyLane
    {
        readonly MiriRenGateway gateway;
        readonly int lane;

        protected GiftLoyaltyLane(MiriRenGateway gateway, int lane)
        {
            this.gateway = gateway;
            this.lane = lane;
        }

        /// <summary>Sends the config message, then the transactions; returns the transactions' replies.</summary>
        protected List<JObject> Session(JObject config, params object[] transactions)
        {
            // The log path is set on the caller's object, so every configuration logs to its
            // lane's own folder; the JObject passed in is modified.
            config["LogPath"] = gateway.LogPath("lane" + lane);
            // The configuration goes first, then each transaction. A transaction may be an
            // anonymous object: JObject.FromObject turns its property names into JSON keys, so new
            // { TransactionType = 34, NoCard = c } sends exactly those two fields.
            var output = gateway.Pos(lane, new[] { config.ToString(Formatting.None) }
                .Concat(transactions.Select(t => JObject.FromObject(t).ToString(Formatting.None))).ToArray());
            // The output has two more items than there are transactions: one skipped at the start,
            // and the configuration's reply, which must succeed before any transaction reply is
            // returned. Two transactions give four items and a returned list of two.
            Assert.Equal(transactions.Length + 2, output.Count);
            var configReply = MiriRenGateway.Reply(output[1]);
            Assert.Equal(1, (int)configReply["Result"]);
            return output.Skip(2).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>The customer receipt's text: tagged chunks joined, or lines joined by newlines.</summary>
        protected static string Receipt(JObject reply, string field = "CustomerReceipt")
            => reply[field]["Chunks"] != null ? string.Join("", reply[field]["Chunks"])
                : string.Join("\n", reply[field]["Lines"].Select(l => System.Text.RegularExpressions.Regex.Replace((string)l["Text"], " {2,}", " ").Trim()));
    }

    /// <summary>
    /// Starts two stubs in givex mode from the same seed; Config points host 1 at the first and
    /// host 2 at the second.
    /// </summary>
    public class GivexStandIns : GiftLoyaltyStandIn
    {
        public readonly int Primary, Backup;

        public GivexStandIns()
        {
            // The seed starts with the user id and password that the configuration must send,
            // followed by cards written as number=balance with an optional :PIN. Card 1 holds
            // 50.00 with PIN 1234, and card 5 holds 10.00 with PIN 2222.
            string[] seed = { "pos1", "secret", "6034000000000001=50.00:1234", "6034000000000002=80.00", "6034000000000003=20.00", "6034000000000004=30.00", "6034000000000005=10.00:2222" };
            Primary = Start("givex", seed);
            Backup = Start("givex", seed);
        }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenGivexTests : GiftLoyaltyLane, IClassFixture<GivexStandIns>
    {
        readonly GivexStandIns givex;

        public MiriRenGivexTests(MiriRenGateway gateway, GivexStandIns givex) : base(gateway, 1)
        {
            this.givex = givex;
        }

        /// <summary>
        /// Configuration for lane 1, in language 1 by default. A port1 of 0 means the first stub;
        /// any other value replaces host 1's port, while host 2 stays on the second stub.
        /// </summary>
        JObject Config(int language = 1, string password = "secret", int port1 = 0) => new JObject
        {
            ["TransactionType"] = 32, ["Acquirer"] = 1000, ["Language"] = language,
            ["GC_Host1"] = "localhost", ["GC_Port1"] = port1 == 0 ? givex.Primary : port1,
            ["GC_Host2"] = "localhost", ["GC_Port2"] = givex.Backup,
            ["GC_UserId"] = "pos1", ["GC_UserPw"] = password, ["GC_Timeout"] = 3000,
        };

        [Fact]
        public void Balance_ReportsTheCardsBalanceAndReceipt()
        {
            // A balance request with the right PIN: Amount and Total both report the seeded 50.00
            // as 5000 cents.
            var balance = Session(Config(), new { TransactionType = 34, NoCard = "6034000000000001", PIN = "1234" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal(5000, (int)balance["Amount"]);
            Assert.Equal(5000, (int)balance["Total"]);
            string receipt = Receipt(balance);
            Assert.Contains("SECURE BALANCE", receipt);
            Assert.Contains("[ST]CARD: [/ST]603400XXXXX0000X", receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$50.00", receipt);
        }

        [Theory]
        [InlineData(40)]
        [InlineData(33)]
        public void Redemption_DebitsTheCard(int type)
        {
            // Each row uses its own card, 80.00 for type 40 and 20.00 for type 33, so the two
            // redemptions don't draw on the same balance.
            string card = type == 40 ? "6034000000000002" : "6034000000000003";
            long before = type == 40 ? 8000 : 2000;
            var replies = Session(Config(),
                new { TransactionType = type, NoCard = card, Amount = 1250, NoCheck = 42 },
                new { TransactionType = 34, NoCard = card });
            var redeem = replies[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal(1250, (int)redeem["Amount"]);
            Assert.Matches(@"^\d+$", (string)redeem["NoTransaction"]);
            string receipt = Receipt(redeem, "TaggedCustomerReceipt");
            Assert.Contains("[ST]CHECK: [/ST]42", receipt);
            Assert.Contains("[ST]TRANS. NO: [/ST]" + redeem["NoTransaction"], receipt);
            // The expected balance line is computed from the seed: 8000 - 1250 = 6750 cents,
            // formatted with the invariant culture as $67.50. For the 2000 card it is $7.50.
            Assert.Contains("[ST]BALANCE: [/ST]$" + ((before - 1250) / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), receipt);
            Assert.Contains("[ST]REDEEM AMOUNT: [/ST]$12.50", receipt);
            Assert.Contains("APPROVED", receipt);
            // The balance request after the redemption confirms that the card was debited by
            // 12.50.
            Assert.Equal(before - 1250, (int)replies[1]["Amount"]);
        }

        [Fact]
        public void State_LogsOnWithABalanceOfCardZero()
        {
            // Type 49 sends no card and must succeed on the configured hosts.
            var state = Session(Config(), new { TransactionType = 49 }).Single();
            Assert.Equal(1, (int)state["Result"]);
            Assert.Equal("SUCCESS", (string)state["Message"]);
        }

        [Theory]
        [InlineData(35, 40)]
        [InlineData(68, 39)]
        [InlineData(69, 39)]
        public void Cancel_ReversesTheOriginalTransaction(int cancel, int original)
        {
            // The original transaction runs in its own session, so the cancel arrives on a freshly
            // configured lane and relies only on the number it names.
            var first = Session(Config(), new { TransactionType = original, NoCard = "6034000000000004", Amount = 500, NoCheck = 46 }).Single();
            Assert.Equal(1, (int)first["Result"]);
            // Cancel, balance, then the same cancel again. All three rows use card 4, which ends
            // at 30.00 each time because each row cancels the 5.00 it has just made.
            var replies = Session(Config(),
                new { TransactionType = cancel, NoCard = "6034000000000004", Amount = 500, NoCheck = 46, NoTransaction = (string)first["NoTransaction"] },
                new { TransactionType = 34, NoCard = "6034000000000004" },
                new { TransactionType = cancel, NoCard = "6034000000000004", Amount = 500, NoCheck = 46, NoTransaction = (string)first["NoTransaction"] });
            Assert.Equal(1, (int)replies[0]["Result"]);
            // The cancel gets a number of its own instead of echoing the original's.
            Assert.NotEqual((string)first["NoTransaction"], (string)replies[0]["NoTransaction"]);
            string receipt = Receipt(replies[0]);
            Assert.Contains("CANCEL", receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$30.00", receipt);
            Assert.Equal(3000, (int)replies[1]["Amount"]);
            // Repeating the cancel is refused with the stub's text.
            Assert.Equal(0, (int)replies[2]["Result"]);
            Assert.Equal("Transaction already cancelled", (string)replies[2]["Message"]);
        }

        [Fact]
        public void Reload_CreditsTheCard()
        {
            // A 20.00 reload on the card seeded with 10.00 and PIN 2222; the receipt and the
            // following balance both show 30.00.
            var replies = Session(Config(),
                new { TransactionType = 39, NoCard = "6034000000000005", PIN = "2222", Amount = 2000, NoCheck = 47 },
                new { TransactionType = 34, NoCard = "6034000000000005", PIN = "2222" });
            var reload = replies[0];
            Assert.Equal(1, (int)reload["Result"]);
            Assert.Equal(2000, (int)reload["Amount"]);
            Assert.Contains("INCREMENT", Receipt(reload));
            Assert.Contains("[ST]BALANCE: [/ST]$30.00", Receipt(reload));
            Assert.Equal(3000, (int)replies[1]["Amount"]);
            Assert.Contains("[ST]TRANS. NO: [/ST]" + reload["NoTransaction"], Receipt(reload));
        }

        [Fact]
        public void Activation_ActivatesANewCardOnce()
        {
            // The card isn't in the seed. The first activation creates it at 25.00 with PIN 5555,
            // the balance confirms it, and a second identical activation is refused.
            var replies = Session(Config(),
                new { TransactionType = 47, NoCard = "6034000000009999", PIN = "5555", Amount = 2500, NoCheck = 48 },
                new { TransactionType = 34, NoCard = "6034000000009999", PIN = "5555" },
                new { TransactionType = 47, NoCard = "6034000000009999", PIN = "5555", Amount = 2500, NoCheck = 48 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(2500, (int)replies[0]["Amount"]);
            Assert.Matches(@"^\d+$", (string)replies[0]["NoTransaction"]);
            Assert.Contains("ACTIVATION", Receipt(replies[0]));
            Assert.Contains("[ST]BALANCE: [/ST]$25.00", Receipt(replies[0]));
            Assert.Equal(2500, (int)replies[1]["Amount"]);
            Assert.Equal(0, (int)replies[2]["Result"]);
            Assert.Equal("Card already active", (string)replies[2]["Message"]);
        }

        [Fact]
        public void CreateCard_IssuesANewCardWithItsBalance()
        {
            // Type 95 sends no card number, and the reply supplies a new 16-digit card.
            var replies = Session(Config(), new { TransactionType = 95, Amount = 1500, NoCheck = 49 });
            var created = replies[0];
            Assert.Equal(1, (int)created["Result"]);
            string card = (string)created["NoCard"];
            Assert.Matches(@"^\d{16}$", card);
            Assert.Matches(@"^\d+$", (string)created["NoTransaction"]);
            string receipt = Receipt(created);
            Assert.Contains("REGISTER", receipt);
            Assert.Contains("[CENTER][ST]" + card + "[/ST][/CENTER]", receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$15.00", receipt);
            // The PIN is taken from the receipt's tagged PIN line and sent in a balance request in
            // a new session, which shows that the new card holds 15.00.
            string pin = System.Text.RegularExpressions.Regex.Match(receipt, @"\[ST\]PIN: \[/ST\](\d+)").Groups[1].Value;
            var balance = Session(Config(), new { TransactionType = 34, NoCard = card, PIN = pin }).Single();
            Assert.Equal(1500, (int)balance["Amount"]);
        }

        [Theory]
        [InlineData(48)]
        [InlineData(43)]
        [InlineData(67)]
        [InlineData(93)]
        public void UnsupportedTypes_AreRefusedInThePosLanguage(int type)
        {
            // Config(0) selects the French refusal text, which each of the four types must get.
            var replies = Session(Config(0), new { TransactionType = type, NoCard = "6034000000000002", Amount = 100 });
            Assert.Equal(0, (int)replies[0]["Result"]);
            Assert.Equal("OPERATION NON SUPPORTÉE", (string)replies[0]["Message"]);
        }

        [Fact]
        public void Failover_WhenHost1RefusesHost2Answers()
        {
            // Host 1 is given a port from FreePort where no stub listens, so the connection fails
            // and the balance must come from host 2, which was started with the same seed.
            var balance = Session(Config(port1: TestSupport.FreePort()), new { TransactionType = 34, NoCard = "6034000000000001", PIN = "1234" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal(5000, (int)balance["Amount"]);
        }

        [Fact]
        public void Mistakes_AreAnsweredWithTheHostsTextInThePosLanguage()
        {
            // In language 0, an unknown card and a wrong PIN get the stub's French texts with
            // result 0.
            var french = Session(Config(0),
                new { TransactionType = 34, NoCard = "6034000000000404" },
                new { TransactionType = 34, NoCard = "6034000000000001", PIN = "9999" });
            Assert.Equal(0, (int)french[0]["Result"]);
            Assert.Equal("Carte inexistante", (string)french[0]["Message"]);
            Assert.Equal("NIP invalide", (string)french[1]["Message"]);
            // A wrong password still passes the configuration reply, which Session requires to
            // succeed; the error shows only on the transaction.
            var wrongPassword = Session(Config(password: "wrong"), new { TransactionType = 34, NoCard = "6034000000000001", PIN = "1234" }).Single();
            Assert.Equal(0, (int)wrongPassword["Result"]);
            Assert.Equal("Invalid user or password", (string)wrongPassword["Message"]);
        }

        [Fact]
        public void RedemptionOverTheBalance_RedeemsWhatIsLeft()
        {
            // The balance is read first, so the test doesn't depend on whether an earlier
            // redemption already lowered card 3 from its seeded 20.00. Then comes a 90.00
            // redemption.
            var replies = Session(Config(),
                new { TransactionType = 34, NoCard = "6034000000000003" },
                new { TransactionType = 40, NoCard = "6034000000000003", Amount = 9000, NoCheck = 50 },
                new { TransactionType = 34, NoCard = "6034000000000003" });
            Assert.Equal(1, (int)replies[1]["Result"]);
            // The redemption is approved for exactly the balance read before it, and the card is
            // left at zero.
            Assert.Equal((int)replies[0]["Amount"], (int)replies[1]["Amount"]);
            Assert.Contains("Partial redemption[/ST][/CENTER][CR][CENTER][ST]APPROVED", Receipt(replies[1]));
            Assert.Contains("[ST]BALANCE: [/ST]$0.00", Receipt(replies[1]));
            Assert.Equal(0, (int)replies[2]["Amount"]);
        }
    }

    public class AckrooStandIn : GiftLoyaltyStandIn
    {
        public readonly int Port;

        public AckrooStandIn()
        {
            // The first two arguments are the token and the device that the configuration sends.
            // Cards follow as number=gift:loyalty, so card 1 holds 10.00 gift and 2.50 loyalty.
            // The 9xxx cards that tests use are not seeded.
            Port = Start("ackroo", "tok123", "dev9", "6277000000000001=10.00:2.50", "6277000000000002=40.00:5.00", "6277000000000003=30.00:0.00",
                "6277000000000004=20.00:0.00", "6277000000000005=20.00:0.00", "6277000000000006=25.00:1.00", "6277000000000008=5.00:0.00",
                "6277000000000009=50.00:0.00", "6277000000000010=20.00:3.00", "6277000000000011=8.00:4.00", "6277000000000012=0.00:6.00");
        }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenAckrooTests : GiftLoyaltyLane, IClassFixture<AckrooStandIn>
    {
        readonly AckrooStandIn ackroo;

        public MiriRenAckrooTests(MiriRenGateway gateway, AckrooStandIn ackroo) : base(gateway, 2)
        {
            this.ackroo = ackroo;
        }

        /// <summary>
        /// Gift-card configuration for lane 2. Host and port go in one string and the token goes in
        /// GC_UserId; the token parameter lets a test send an unknown one.
        /// </summary>
        JObject GcConfig(int language = 1, string token = "tok123") => new JObject
        {
            ["TransactionType"] = 32, ["Acquirer"] = 1002, ["Language"] = language,
            ["GC_Host1"] = "localhost:" + ackroo.Port, ["GC_UserId"] = token, ["NoDevice"] = "dev9", ["GC_Timeout"] = 3000,
        };

        [Fact]
        public void GiftBalance_AddsGiftAndLoyaltyBalances()
        {
            var balance = Session(GcConfig(), new { TransactionType = 34, NoCard = "6277000000000001" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal("Balance: \tSUCCESS", (string)balance["Message"]);
            // Amount adds the gift and loyalty balances: 10.00 + 2.50 gives 1250 cents.
            Assert.Equal(1250, (int)balance["Amount"]);
            string receipt = Receipt(balance);
            Assert.Contains("CARD NUMBER: ************0001", receipt);
            Assert.Contains("GIFT: $10.00\nLOYALTY: $2.50", receipt);
        }

        [Fact]
        public void GiftRedemption_DebitsTheCard()
        {
            var replies = Session(GcConfig(),
                new { TransactionType = 40, NoCard = "6277000000000002", Amount = 1150, NoCheck = 43 },
                new { TransactionType = 34, NoCard = "6277000000000002" });
            var redeem = replies[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal("Redemption: \tSUCCESS", (string)redeem["Message"]);
            Assert.Equal(1150, (int)redeem["Amount"]);
            string receipt = Receipt(redeem);
            Assert.Contains("TRANSACTION ID: " + redeem["NoTransaction"], receipt);
            Assert.Contains("INVOICE#: 43", receipt);
            // Receipt joins lines with newlines and keeps empty lines, so the blank line between
            // the title and the amount shows up as two newlines.
            Assert.Contains("REDEEM CARD\n\nAMOUNT: $11.50", receipt);
            Assert.Contains("GIFT: $28.50\nLOYALTY: $5.00", receipt);
            // Card 2 starts at 40.00 gift plus 5.00 loyalty, 4500 in all; after the 11.50
            // redemption the balance reports 3350.
            Assert.Equal(4500 - 1150, (int)replies[1]["Amount"]);
        }

        /// <summary>
        /// Loyalty configuration for the same stub, using type 51 and LOY_ keys instead of GC_
        /// ones.
        /// </summary>
        JObject LoyConfig(int language = 1) => new JObject
        {
            ["TransactionType"] = 51, ["Acquirer"] = 2999, ["Language"] = language,
            ["LOY_Host1"] = "localhost:" + ackroo.Port, ["LOY_UserId"] = "tok123", ["LOY_UserPw"] = "unused", ["NoDevice"] = "dev9", ["LOY_Timeout"] = 3000,
        };

        [Fact]
        public void State_IsConnectedWhenTheServiceAnswers()
        {
            var gift = Session(GcConfig(), new { TransactionType = 49 }).Single();
            Assert.Equal(1, (int)gift["Result"]);
            Assert.Equal("Communication state: \tSUCCESS", (string)gift["Message"]);
            // The loyalty state request uses language 0, so its label and success word come back
            // in French.
            var loyalty = Session(LoyConfig(0), new { TransactionType = 50 }).Single();
            Assert.Equal(1, (int)loyalty["Result"]);
            Assert.Equal("État de la communication: \tSUCCÈS", (string)loyalty["Message"]);
        }

        [Fact]
        public void PartialRedemption_DebitsWhatTheCardHolds()
        {
            // Asking 50.00 of a card that holds 30.00 gift returns 3000, so the redemption takes
            // what the card holds.
            var redeem = Session(GcConfig(), new { TransactionType = 33, NoCard = "6277000000000003", Amount = 5000, NoCheck = 51 }).Single();
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal(3000, (int)redeem["Amount"]);
            Assert.Contains("AMOUNT: $30.00", Receipt(redeem));
            Assert.Contains("GIFT: $0.00", Receipt(redeem));
        }

        [Theory]
        [InlineData(39, "6277000000000004", "Reload card: \tSUCCESS", "FUND CARD")]
        [InlineData(48, "6277000000000005", "Refund card: \tSUCCESS", "REFUND CARD")]
        public void ReloadAndRefund_CreditTheGiftBalance(int type, string card, string message, string label)
        {
            // The rows use cards 4 and 5, both seeded at 20.00, so 15.25 brings each one to 35.25.
            var credit = Session(GcConfig(), new { TransactionType = type, NoCard = card, Amount = 1525, NoCheck = 52 }).Single();
            Assert.Equal(1, (int)credit["Result"]);
            Assert.Equal(message, (string)credit["Message"]);
            Assert.Equal(1525, (int)credit["Amount"]);
            Assert.Contains(label + "\n\nAMOUNT: $15.25", Receipt(credit));
            Assert.Contains("GIFT: $35.25", Receipt(credit));
        }

        [Fact]
        public void CashOut_EmptiesTheGiftBalance()
        {
            // No amount is sent. The reply's 2500 is the whole gift balance of card 6, and its
            // 1.00 loyalty is left untouched.
            var cash = Session(GcConfig(), new { TransactionType = 43, NoCard = "6277000000000006", NoCheck = 53 }).Single();
            Assert.Equal(1, (int)cash["Result"]);
            Assert.Equal(2500, (int)cash["Amount"]);
            Assert.Contains("CASH OUT\n\nAMOUNT: $25.00", Receipt(cash));
            Assert.Contains("GIFT: $0.00\nLOYALTY: $1.00", Receipt(cash));
        }

        [Fact]
        public void GiftActivation_IssuesTheCardOnce()
        {
            // The card isn't seeded, so the same activation sent twice is approved once and then
            // refused.
            var replies = Session(GcConfig(),
                new { TransactionType = 47, CardType = 0, NoCard = "6277000000009001", Amount = 3000, NoCheck = 54 },
                new { TransactionType = 47, CardType = 0, NoCard = "6277000000009001", Amount = 3000, NoCheck = 54 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(3000, (int)replies[0]["Amount"]);
            Assert.Contains("ACTIVATE CARD\n\nAMOUNT: $30.00", Receipt(replies[0]));
            Assert.Contains("GIFT: $30.00", Receipt(replies[0]));
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Card activation: \tCARD HAS ALREADY BEEN ACTIVATED", (string)replies[1]["Message"]);
        }

        [Fact]
        public void PromoActivation_CreditsAnActiveCardAndIssuesANewOne()
        {
            // A promotion on seeded card 8 (5.00 gift) and one on new card 9002. The later balance
            // of card 8 is 1500: its 5.00 gift plus the 10.00 promotion.
            var replies = Session(GcConfig(),
                new { TransactionType = 47, CardType = 1, NoCard = "6277000000000008", Amount = 1000, Expiration = "2027-01-31", NoCheck = 55 },
                new { TransactionType = 47, CardType = 1, NoCard = "6277000000009002", Amount = 700, Expiration = "2027-02-28", NoCheck = 55 },
                new { TransactionType = 34, NoCard = "6277000000000008" });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(1, (int)replies[0]["CardType"]);
            Assert.Contains("PROMOTION: $10.00", Receipt(replies[0]));
            Assert.Contains("GIFT: $5.00", Receipt(replies[0]));
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(700, (int)replies[1]["Amount"]);
            Assert.Contains("PROMOTION: $7.00", Receipt(replies[1]));
            Assert.Equal(1500, (int)replies[2]["Amount"]);
        }

        [Theory]
        [InlineData(35, 40, "REDEEM CARD CANCEL")]
        [InlineData(67, 47, "ACTIVATE CARD CANCEL")]
        [InlineData(68, 39, "FUND CARD CANCEL")]
        [InlineData(69, 48, "REFUND CARD CANCEL")]
        public void Cancels_ReverseTheOriginalTransaction(int cancel, int original, string label)
        {
            // The activation row needs a card that doesn't exist yet: cancel 67 gives
            // 627700000000919 + 7 = 6277000000009197. The other rows share card 9 at 50.00, and
            // each one's cancel restores it.
            string card = original == 47 ? "627700000000919" + cancel % 10 : "6277000000000009";
            var first = Session(GcConfig(), new { TransactionType = original, CardType = 0, NoCard = card, Amount = 1200, NoCheck = 56 }).Single();
            Assert.Equal(1, (int)first["Result"]);
            var replies = Session(GcConfig(),
                new { TransactionType = cancel, NoCard = card, NoTransaction = (string)first["NoTransaction"], NoCheck = 56 },
                new { TransactionType = cancel, NoCard = card, NoTransaction = (string)first["NoTransaction"], NoCheck = 56 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(1200, (int)replies[0]["Amount"]);
            Assert.Contains(label + "\n\nAMOUNT: $12.00", Receipt(replies[0]));
            // After a cancel the gift balance is back at 50.00 on card 9, or at 0.00 for the
            // cancelled activation.
            Assert.Contains("GIFT: $" + (original == 47 ? "0.00" : "50.00"), Receipt(replies[0]));
            Assert.Equal(0, (int)replies[1]["Result"]);
            // Only the end of the message is fixed; the text before the tab is the operation's
            // label, which differs per row.
            Assert.EndsWith("\tTHE TRANSACTION HAS ALREADY BEEN REVERSED", (string)replies[1]["Message"]);
        }

        [Fact]
        public void Mistakes_AreAnsweredWithTheServicesText()
        {
            var french = Session(GcConfig(0),
                new { TransactionType = 34, NoCard = "6277000000000404" },
                new { TransactionType = 40, NoCard = "6277000000000001", Amount = 99900, NoCheck = 57 });
            Assert.Equal(0, (int)french[0]["Result"]);
            // In language 0 the label before the tab is French, and the service's text after it is
            // in French too.
            Assert.Equal("Solde: \tLA CARTE EST INVALIDE / N'EXISTE PAS", (string)french[0]["Message"]);
            Assert.Equal(0, (int)french[1]["Result"]);
            Assert.StartsWith("Rachat: \tLE SOLDE", (string)french[1]["Message"]);
            // An unknown token still passes the configuration, and the 1.00 redemption answers
            // UNAUTHORIZED.
            var wrongToken = Session(GcConfig(token: "stolen"), new { TransactionType = 40, NoCard = "6277000000000001", Amount = 100, NoCheck = 57 }).Single();
            Assert.Equal(0, (int)wrongToken["Result"]);
            Assert.Equal("Redemption: \tUNAUTHORIZED", (string)wrongToken["Message"]);
        }

        [Fact]
        public void LoyaltyAccumulation_EarnsOnActiveCardsAndIssuesNewOnes()
        {
            // Card 10 starts with 3.00 loyalty, and accumulating on 40.00 returns 200 and brings
            // loyalty to 5.00. Card 9003 isn't seeded; 20.00 returns 100 and prints 1.00.
            var replies = Session(LoyConfig(),
                new { TransactionType = 55, NoCard = "6277000000000010", Amount = 4000, NoCheck = 58 },
                new { TransactionType = 55, NoCard = "6277000000009003", Amount = 2000, NoCheck = 58 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("Accumulation: \tSUCCESS", (string)replies[0]["Message"]);
            Assert.Equal(200, (int)replies[0]["Amount"]);
            Assert.Contains("LOYALTY: $5.00", Receipt(replies[0]));
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(100, (int)replies[1]["Amount"]);
            Assert.Contains("LOYALTY: $1.00", Receipt(replies[1]));
        }

        [Fact]
        public void LoyaltyRedemptionAndItsCancel()
        {
            // Card 11 holds 8.00 gift and 4.00 loyalty. Redeeming 10.00 leaves 0.00 and 2.00, and
            // cancelling by the redemption's number restores both balances.
            var redeem = Session(LoyConfig(), new { TransactionType = 60, NoCard = "6277000000000011", Amount = 1000, NoCheck = 59 }).Single();
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal("Redemption: \tSUCCESS", (string)redeem["Message"]);
            Assert.Equal(1000, (int)redeem["Amount"]);
            Assert.Contains("GIFT: $0.00\nLOYALTY: $2.00", Receipt(redeem));
            var cancel = Session(LoyConfig(), new { TransactionType = 66, NoCard = "6277000000000011", NoTransaction = (string)redeem["NoTransaction"], NoCheck = 59 }).Single();
            Assert.Equal(1, (int)cancel["Result"]);
            Assert.Equal("Redemption cancel: \tSUCCESS", (string)cancel["Message"]);
            Assert.Equal(1000, (int)cancel["Amount"]);
            Assert.Contains("GIFT: $8.00\nLOYALTY: $4.00", Receipt(cancel));
        }

        [Fact]
        public void LoyaltyReturnConfig_GivesBackTheLanesSettings()
        {
            // Type 63 returns the lane's own settings. The keys come back in different case:
            // Loy_Host1 for the LOY_Host1 that was sent.
            var config = Session(LoyConfig(), new { TransactionType = 63 }).Single();
            Assert.Equal(1, (int)config["Result"]);
            Assert.Equal(2999, (int)config["Acquirer"]);
            Assert.Equal("localhost:" + ackroo.Port, (string)config["Loy_Host1"]);
            Assert.Equal("dev9", (string)config["NoDevice"]);
        }

        [Fact]
        public void LoyaltyBalance_ReportsTheCardsBalances()
        {
            // Card 12 has no gift balance and 6.00 loyalty, reported as 600 in
            // LoyPtsAvailableDollars and flagged as redeemable.
            var balance = Session(LoyConfig(), new { TransactionType = 56, NoCard = "6277000000000012" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal(600, (int)balance["LoyPtsAvailableDollars"]);
            Assert.Equal(1, (int)balance["LoyRedeemable"]);
            Assert.Contains("BALANCE", Receipt(balance));
            Assert.Contains("GIFT: $0.00\nLOYALTY: $6.00", Receipt(balance));
        }
    }

    public class AnyCardStandIns : GiftLoyaltyStandIn
    {
        public readonly int Port, ShortTokens;

        public AnyCardStandIns()
        {
            // Cards are written as number=balance with an optional :PIN.
            string[] cards = { "7777000000000001=25.00:4321", "7777000000000002=60.00:1111", "7777000000000003=10.00", "7777000000000004=40.00",
                "7777000000000005=40.00", "7777000000000006=15.00" };
            // The first four arguments are the API key, user, password and branch that the
            // configuration sends, in that order; the fifth is 600.
            Port = Start("anycard", new[] { "key42", "store7", "pw7", "loc3", "600" }.Concat(cards).ToArray());
            // A second stub with the same arguments except the fifth, which is 1.
            // ExpiredToken_IsRenewedAndTheCallRetried uses it and sleeps 1.5 s between its two
            // calls.
            ShortTokens = Start("anycard", new[] { "key42", "store7", "pw7", "loc3", "1" }.Concat(cards).ToArray());
        }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenAnyCardTests : GiftLoyaltyLane, IClassFixture<AnyCardStandIns>
    {
        readonly AnyCardStandIns anyCard;

        public MiriRenAnyCardTests(MiriRenGateway gateway, AnyCardStandIns anyCard) : base(gateway, 3)
        {
            this.anyCard = anyCard;
        }

        /// <summary>
        /// Configuration for lane 3. The apiKey and port parameters let a test send a wrong key or
        /// target the second stub.
        /// </summary>
        JObject Config(int language = 1, string apiKey = "key42", int port = 0) => new JObject
        {
            ["TransactionType"] = 32, ["Acquirer"] = 1005, ["Language"] = language,
            ["GC_Host1"] = "localhost:" + (port == 0 ? anyCard.Port : port), ["GC_UserId"] = "store7", ["GC_UserPw"] = "pw7",
            ["GC_ApiKey"] = apiKey, ["GC_Branch"] = "loc3", ["GC_Timeout"] = 3000,
        };

        [Fact]
        public void Balance_ReportsTheCardsBalance()
        {
            var balance = Session(Config(), new { TransactionType = 34, NoCard = "7777000000000001", PIN = "4321" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal(2500, (int)balance["Amount"]);
            string receipt = Receipt(balance);
            // The masked card keeps only its last four digits, and a tagged line with an empty
            // label then carries the card's kind.
            Assert.Contains("[ST]CARD: [/ST]******0001[CR][ST][/ST]RELOADABLE", receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$25.00", receipt);
        }

        [Fact]
        public void Redemption_DebitsTheCard()
        {
            // Card 2 starts at 60.00 with PIN 1111. A 10.00 redemption leaves 50.00, which both
            // the receipt and the later balance show.
            var replies = Session(Config(),
                new { TransactionType = 40, NoCard = "7777000000000002", PIN = "1111", Amount = 1000, NoCheck = 44 },
                new { TransactionType = 34, NoCard = "7777000000000002", PIN = "1111" });
            var redeem = replies[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal(1000, (int)redeem["Amount"]);
            string receipt = Receipt(redeem);
            Assert.Contains("[ST]INVOICE #: [/ST]44", receipt);
            Assert.Contains("[ST]TRANSACTION: [/ST]" + redeem["NoTransaction"], receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$50.00", receipt);
            Assert.Equal(5000, (int)replies[1]["Amount"]);
        }

        [Fact]
        public void State_GetsAToken()
        {
            var state = Session(Config(), new { TransactionType = 49 }).Single();
            Assert.Equal(1, (int)state["Result"]);
        }

        [Theory]
        [InlineData(48, "Refund")]
        [InlineData(39, "Reload")]
        public void RefundAndReload_CreditTheCard(int type, string label)
        {
            // Cards 4 and 5 both hold 40.00, so 15.50 brings each one to 55.50.
            string card = type == 48 ? "7777000000000004" : "7777000000000005";
            var credit = Session(Config(), new { TransactionType = type, NoCard = card, Amount = 1550, NoCheck = 61 }).Single();
            Assert.Equal(1, (int)credit["Result"]);
            Assert.Equal(1550, (int)credit["Amount"]);
            string receipt = Receipt(credit);
            Assert.Contains(label, receipt);
            Assert.Contains("[ST]TRANSACTION: [/ST]" + credit["NoTransaction"], receipt);
            Assert.Contains("[ST]BALANCE: [/ST]$55.50", receipt);
        }

        [Fact]
        public void ActivationAndDeactivation()
        {
            // A new card: activation at 20.00, a repeat that is refused, a type 93 deactivation,
            // then a balance that is refused because the card is no longer active.
            var replies = Session(Config(),
                new { TransactionType = 47, NoCard = "7777000000009001", Amount = 2000, NoCheck = 62 },
                new { TransactionType = 47, NoCard = "7777000000009001", Amount = 2000, NoCheck = 62 },
                new { TransactionType = 93, NoCard = "7777000000009001" },
                new { TransactionType = 34, NoCard = "7777000000009001" });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(2000, (int)replies[0]["Amount"]);
            Assert.Contains("[ST]BALANCE: [/ST]$20.00", Receipt(replies[0]));
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Card is already active", (string)replies[1]["Message"]);
            Assert.Equal(1, (int)replies[2]["Result"]);
            Assert.Contains("Deactivate", Receipt(replies[2]));
            Assert.Equal(0, (int)replies[3]["Result"]);
            Assert.Equal("Card is not active", (string)replies[3]["Message"]);
        }

        [Theory]
        [InlineData(35, 40)]
        [InlineData(67, 47)]
        [InlineData(68, 39)]
        [InlineData(69, 48)]
        public void Cancels_ReverseTheTransaction(int cancel, int original)
        {
            // The activation row uses 777700000000919 + 7 = 7777000000009197. The other three rows
            // share card 6 at 15.00, and each row's cancel restores it.
            string card = original == 47 ? "777700000000919" + cancel % 10 : "7777000000000006";
            var first = Session(Config(), new { TransactionType = original, NoCard = card, Amount = 500, NoCheck = 63 }).Single();
            Assert.Equal(1, (int)first["Result"]);
            var replies = Session(Config(),
                new { TransactionType = cancel, NoCard = card, NoTransaction = (string)first["NoTransaction"], OriginalTransactionType = original, NoCheck = 63 },
                new { TransactionType = cancel, NoCard = card, NoTransaction = (string)first["NoTransaction"], OriginalTransactionType = original, NoCheck = 63 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            // After a cancel the balance is back at 15.00, or at 0.00 for the cancelled
            // activation.
            Assert.Contains("[ST]BALANCE: [/ST]$" + (original == 47 ? "0.00" : "15.00"), Receipt(replies[0]));
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Transaction already reversed", (string)replies[1]["Message"]);
        }

        [Theory]
        [InlineData(43)]
        [InlineData(95)]
        public void UnsupportedTypes_AreRefused(int type)
        {
            var reply = Session(Config(), new { TransactionType = type, NoCard = "7777000000000003", Amount = 100 }).Single();
            Assert.Equal(0, (int)reply["Result"]);
            Assert.Equal("OPERATION NOT SUPPORTED", (string)reply["Message"]);
        }

        [Fact]
        public void ExpiredToken_IsRenewedAndTheCallRetried()
        {
            // Two balance requests in separate sessions on the short-token stub, with a pause
            // between them; the second must still succeed with the same 1000.
            var first = Session(Config(port: anyCard.ShortTokens), new { TransactionType = 34, NoCard = "7777000000000003" }).Single();
            Assert.Equal(1000, (int)first["Amount"]);
            // The pause is longer than the 1 given as the short-token stub's fifth argument.
            Thread.Sleep(1500);
            var second = Session(Config(port: anyCard.ShortTokens), new { TransactionType = 34, NoCard = "7777000000000003" }).Single();
            Assert.Equal(1, (int)second["Result"]);
            Assert.Equal(1000, (int)second["Amount"]);
        }

        [Fact]
        public void Mistakes_AreAnsweredWithTheServicesText()
        {
            var replies = Session(Config(),
                new { TransactionType = 34, NoCard = "7777000000000404" },
                new { TransactionType = 40, NoCard = "7777000000000001", PIN = "0000", Amount = 100, NoCheck = 64 });
            Assert.Equal(0, (int)replies[0]["Result"]);
            Assert.Equal("Card not found", (string)replies[0]["Message"]);
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Invalid PIN", (string)replies[1]["Message"]);
            // The state request alone is enough to bring back the stub's answer to a wrong API
            // key.
            var wrongKey = Session(Config(apiKey: "guess"), new { TransactionType = 49 }).Single();
            Assert.Equal(0, (int)wrongKey["Result"]);
            Assert.Equal("Invalid API credentials", (string)wrongKey["Message"]);
        }
    }

    public class DataCandyStandIn : GiftLoyaltyStandIn
    {
        public readonly int Port;

        public DataCandyStandIn()
        {
            // Arguments: merchant id and password, app user, app password and app key. Then come
            // gift cards as number=balance, or =new or =promo for cards not active yet. Then come
            // loyalty members, each entry an L before the number, then points, name, contact
            // details and language.
            Port = Start("datacandy", "m100", "mpw100", "appu", "apppw", "key7", "6200000000000001=30.00", "6200000000000002=45.00", "6200000000000003=20.00",
                "6200000000000004=new", "6200000000000005=promo", "6200000000000006=new", "6200000000000007=20.00", "6200000000000008=20.00",
                "6200000000000009=33.00", "6200000000000010=50.00",
                "L7000000000000001=2500:Anne:Roy:5145550101:anne@example.com:fr", "L7000000000000002=1000:Bob:Lee:4185550102:bob@example.com:en",
                "L7000000000000003=800:Carl:Diaz:4505550103:carl@example.com:en", "L7000000000000004=0:Dana:Fox:8195550104:dana@example.com:fr",
                "L7000000000000005=3000:Eve:Gold:6135550105:eve@example.com:en");
        }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenDataCandyTests : GiftLoyaltyLane, IClassFixture<DataCandyStandIn>
    {
        readonly DataCandyStandIn dataCandy;

        public MiriRenDataCandyTests(MiriRenGateway gateway, DataCandyStandIn dataCandy) : base(gateway, 4)
        {
            this.dataCandy = dataCandy;
        }

        /// <summary>
        /// Gift configuration for lane 4, with station 2 and branch b12; the password parameter
        /// lets a test send a wrong one.
        /// </summary>
        JObject GcConfig(int language = 1, string password = "mpw100") => new JObject
        {
            ["TransactionType"] = 32, ["Acquirer"] = 1003, ["Language"] = language, ["NoStation"] = 2,
            ["GC_Host1"] = "localhost:" + dataCandy.Port, ["GC_Branch"] = "b12", ["GC_UserId"] = "m100", ["GC_UserPw"] = password, ["GC_Timeout"] = 3000,
        };

        [Fact]
        public void GiftBalance_ReportsTheCardsBalance()
        {
            var balance = Session(GcConfig(), new { TransactionType = 34, NoCard = "6200000000000001" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal("Balance: \tSUCCESS", (string)balance["Message"]);
            Assert.Equal(3000, (int)balance["Amount"]);
            string receipt = Receipt(balance, "TaggedCustomerReceipt");
            Assert.Contains("CARD BALANCE", receipt);
            // The card shows its first six and last four digits, and the confirmation number is
            // the reply's NoTransaction.
            Assert.Contains("[ST]GIFT CARD: [/ST]620000******0001[CR][ST]CONFIRMATION #: [/ST]" + balance["NoTransaction"], receipt);
            Assert.Contains("[ST] BALANCE[/ST]$30.00", receipt);
        }

        [Theory]
        [InlineData(40)]
        [InlineData(33)]
        public void GiftRedemption_DebitsTheCardOnCommit(int type)
        {
            // Type 40 uses card 2 (45.00) and type 33 uses card 3 (20.00).
            string card = type == 40 ? "6200000000000002" : "6200000000000003";
            int before = type == 40 ? 4500 : 2000;
            var replies = Session(GcConfig(),
                new { TransactionType = type, NoCard = card, Amount = 1234, NoCheck = 45 },
                new { TransactionType = 34, NoCard = card });
            var redeem = replies[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal(1234, (int)redeem["Amount"]);
            // Amount2 carries the balance after the redemption: 4500 - 1234 = 3266 for type 40,
            // and 2000 - 1234 = 766 for type 33.
            Assert.Equal(before - 1234, (int)redeem["Amount2"]);
            string receipt = Receipt(redeem, "TaggedCustomerReceipt");
            Assert.Contains("CARD REDEMPTION", receipt);
            Assert.Contains("[ST]INVOICE #: [/ST]45", receipt);
            Assert.Contains("[ST]CONFIRMATION #: [/ST]" + redeem["NoTransaction"], receipt);
            Assert.Contains("[ST] AMOUNT[/ST]$12.34", receipt);
            Assert.Equal(before - 1234, (int)replies[1]["Amount"]);
        }

        [Fact]
        public void GiftState_AsksForTheMerchant()
        {
            var state = Session(GcConfig(), new { TransactionType = 49 }).Single();
            Assert.Equal(1, (int)state["Result"]);
            Assert.Equal("Communication state: \tSUCCESS", (string)state["Message"]);
        }

        [Theory]
        [InlineData("6200000000000004", 0, "GIFT CARD: ", "")]
        [InlineData("6200000000000005", 1, "PROMO CARD: ", "2027-06-30")]
        public void GiftActivation_ActivatesOnCommit(string card, int cardType, string cardLabel, string expiry)
        {
            var replies = Session(GcConfig(),
                new { TransactionType = 47, CardType = cardType, NoCard = card, Amount = 2500, NoCheck = 65 },
                new { TransactionType = 34, NoCard = card });
            var activation = replies[0];
            Assert.Equal(1, (int)activation["Result"]);
            Assert.Equal("Card activation: \tSUCCESS", (string)activation["Message"]);
            Assert.Equal(2500, (int)activation["Amount"]);
            Assert.Equal(cardType, (int)activation["CardType"]);
            // ExpDate is empty for the gift card and holds the stub's date for the promotional
            // card.
            Assert.Equal(expiry, (string)activation["ExpDate"]);
            string receipt = Receipt(activation, "TaggedCustomerReceipt");
            Assert.Contains("CARD ACTIVATION", receipt);
            // Substring(12) keeps the last four digits, so 6200000000000004 prints as
            // 620000******0004.
            Assert.Contains("[ST]" + cardLabel + "[/ST]620000******" + card.Substring(12), receipt);
            Assert.Contains("[ST] BALANCE[/ST]$25.00", receipt);
            Assert.Equal(2500, (int)replies[1]["Amount"]);
        }

        [Fact]
        public void GiftActivation_OfTheWrongCardTypeIsNotCommitted()
        {
            // Card 6 is seeded as an inactive gift card. Activating it as type 1 is refused, and
            // the balance then shows that the card was never activated.
            var replies = Session(GcConfig(),
                new { TransactionType = 47, CardType = 1, NoCard = "6200000000000006", Amount = 2500, NoCheck = 66 },
                new { TransactionType = 34, NoCard = "6200000000000006" });
            Assert.Equal(0, (int)replies[0]["Result"]);
            Assert.Equal("Card activation: \tBAD CARD TYPE", (string)replies[0]["Message"]);
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Balance: \tCard not found (3)", (string)replies[1]["Message"]);
        }

        [Theory]
        [InlineData(39, "6200000000000007", "CARD INCREMENT")]
        [InlineData(48, "6200000000000008", "CARD REFUND")]
        public void GiftReloadAndRefund_CreditTheCard(int type, string card, string label)
        {
            var credit = Session(GcConfig(), new { TransactionType = type, NoCard = card, Amount = 1010, NoCheck = 67 }).Single();
            Assert.Equal(1, (int)credit["Result"]);
            Assert.Equal(1010, (int)credit["Amount"]);
            // Cards 7 and 8 hold 20.00, so adding 10.10 gives 3010 in Amount2 and $30.10 on the
            // receipt.
            Assert.Equal(3010, (int)credit["Amount2"]);
            string receipt = Receipt(credit, "TaggedCustomerReceipt");
            Assert.Contains(label, receipt);
            // The refund prints an R before the check number, as R67; the reload prints just 67.
            Assert.Contains("[ST]INVOICE #: [/ST]" + (type == 48 ? "R" : "") + "67", receipt);
            Assert.Contains("[ST] AMOUNT[/ST]$10.10", receipt);
            Assert.Contains("[ST] BALANCE[/ST]$30.10", receipt);
        }

        [Fact]
        public void GiftCashOut_EmptiesTheCard()
        {
            var replies = Session(GcConfig(),
                new { TransactionType = 43, NoCard = "6200000000000009", NoCheck = 68 },
                new { TransactionType = 34, NoCard = "6200000000000009" });
            Assert.Equal(1, (int)replies[0]["Result"]);
            // No amount is sent. The whole 33.00 comes back in Amount, and Amount2 falls to 0.
            Assert.Equal(3300, (int)replies[0]["Amount"]);
            Assert.Equal(0, (int)replies[0]["Amount2"]);
            Assert.Contains("EMPTY A CARD", Receipt(replies[0], "TaggedCustomerReceipt"));
            Assert.Equal(0, (int)replies[1]["Amount"]);
        }

        [Theory]
        [InlineData(35, 40)]
        [InlineData(68, 39)]
        [InlineData(69, 48)]
        [InlineData(67, 47)]
        public void GiftCancels_ReverseTheCommittedTransaction(int cancel, int original)
        {
            // Cancel 67 uses 6200000000009197, a card with no seed entry. The others share card 10
            // at 50.00, which each cancel restores.
            string card = original == 47 ? "620000000000919" + cancel % 10 : "6200000000000010";
            var first = Session(GcConfig(), new { TransactionType = original, NoCard = card, Amount = 700, NoCheck = 69 }).Single();
            Assert.Equal(1, (int)first["Result"]);
            var replies = Session(GcConfig(),
                new { TransactionType = cancel, NoCard = card, Amount = 700, NoCheck = 69, NoTransaction = (string)first["NoTransaction"] },
                new { TransactionType = cancel, NoCard = card, Amount = 700, NoCheck = 69, NoTransaction = (string)first["NoTransaction"] });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(700, (int)replies[0]["Amount"]);
            // Amount2 is the balance after the cancel: 5000 for card 10, or 0 for the cancelled
            // activation.
            Assert.Equal(original == 47 ? 0 : 5000, (int)replies[0]["Amount2"]);
            Assert.Contains("CANCEL", Receipt(replies[0], "TaggedCustomerReceipt"));
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.EndsWith("\tTransaction already cancelled (13)", (string)replies[1]["Message"]);
        }

        /// <summary>
        /// Loyalty configuration with the LOY_ host, branch and credentials plus the LOY_App values
        /// matching the stub's app arguments; both hosts point to the same stub.
        /// </summary>
        JObject LoyConfig(int language = 1) => new JObject
        {
            ["TransactionType"] = 51, ["Acquirer"] = 2001, ["Language"] = language, ["NoStation"] = 2,
            ["LOY_Host1"] = "localhost:" + dataCandy.Port, ["LOY_Branch"] = "b12", ["LOY_UserId"] = "m100", ["LOY_UserPw"] = "mpw100", ["LOY_Timeout"] = 3000,
            ["LOY_AppHost"] = "localhost:" + dataCandy.Port, ["LOY_AppUser"] = "appu", ["LOY_AppPw"] = "apppw", ["LOY_AppKey"] = "key7", ["LOY_AppFormat"] = "f2",
        };

        [Fact]
        public void LoyaltyReturnConfig_GivesBackTheLanesSettings()
        {
            var config = Session(LoyConfig(0), new { TransactionType = 63 }).Single();
            Assert.Equal(1, (int)config["Result"]);
            Assert.Equal("SUCCÈS", (string)config["Message"]);
            Assert.Equal(2001, (int)config["Acquirer"]);
            Assert.Equal("b12", (string)config["Loy_Branch"]);
            Assert.Equal("localhost:" + dataCandy.Port, (string)config["Loy_AppHost"]);
        }

        [Fact]
        public void LoyaltyState_AsksForTheMerchant()
        {
            var state = Session(LoyConfig(), new { TransactionType = 50 }).Single();
            Assert.Equal(1, (int)state["Result"]);
            Assert.Equal("Communication state: \tSUCCESS", (string)state["Message"]);
        }

        [Fact]
        public void ProfileSearch_FindsTheMemberByPhone()
        {
            // Search type 2 with a phone number written with dashes, while the stub's seed holds
            // the number without them.
            var search = Session(LoyConfig(), new { TransactionType = 41, SearchType = 2, SearchString = "514-555-0101" }).Single();
            Assert.Equal(1, (int)search["Result"]);
            var profile = (JObject)search["ProfilesList"]["Profiles"].Single();
            Assert.Equal("7000000000000001", (string)profile["NoCard"]);
            // The member's seed language fr comes back as Language 0, the same value that selects
            // French replies in these configurations. The name comes back in capitals, first name
            // then last.
            Assert.Equal(0, (int)profile["Language"]);
            Assert.Equal("ANNE ROY", (string)profile["Name"]);
            Assert.Equal("514-555-0101", (string)profile["Phone"]);
        }

        [Fact]
        public void VirtualCard_IsCreatedAndUsable()
        {
            var created = Session(LoyConfig(), new { TransactionType = 65 }).Single();
            Assert.Equal(1, (int)created["Result"]);
            string card = (string)created["NoCard"];
            // A virtual card has 15 digits, while the seeded loyalty numbers have 16 once their
            // leading L is dropped.
            Assert.Matches(@"^\d{15}$", card);
            var balance = Session(LoyConfig(), new { TransactionType = 56, NoCard = card }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal(0, (int)balance["LoyPtsAvailable"]);
        }

        [Fact]
        public void LoyaltyBalance_ReportsPointsAndDollars()
        {
            var balance = Session(LoyConfig(), new { TransactionType = 56, NoCard = "7000000000000002" }).Single();
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal("Balance: \tSUCCESS", (string)balance["Message"]);
            // Card 2's seed of 1000 is reported as 1000 in LoyPtsAvailableDollars and as 100000
            // points, a factor of 100.
            Assert.Equal(100000, (int)balance["LoyPtsAvailable"]);
            Assert.Equal(1000, (int)balance["LoyPtsAvailableDollars"]);
            Assert.Equal(1000, (int)balance["LoyPtsTotalDollars"]);
        }

        [Fact]
        public void Accumulation_EarnsOnEligibleItemsAndReportsRewardsAndProgress()
        {
            // Only the eligible item counts: Total is the coffee line's 5200, not the 6500 sale
            // amount.
            var acc = Session(LoyConfig(), new
            {
                TransactionType = 55, NoCard = "7000000000000005", Amount = 6500, NoCheck = 72,
                Items = new[] { new { NoItem = "COFFEE", Qty = 2m, Total = 5200, Eligible = 1 }, new { NoItem = "GIFTCARD", Qty = 1m, Total = 1300, Eligible = 0 } },
            }).Single();
            Assert.Equal(1, (int)acc["Result"]);
            Assert.Equal(5200, (int)acc["Total"]);
            // Card 5 starts at 3000, and earning 520 on 5200 brings it to 3520 in
            // LoyPtsAvailableDollars, or 352000 points.
            Assert.Equal(352000, (int)acc["LoyPtsAvailable"]);
            Assert.Equal(3520, (int)acc["LoyPtsAvailableDollars"]);
            Assert.Equal("You earned 520 points", (string)acc["CustomMessage"][0]);
            Assert.Equal("FREE COFFEE", (string)acc["RewardsList"]["Rewards"].Single()["Description"]);
            Assert.EndsWith("$2.00/$50.00", (string)acc["ProgressList"]["Progresses"].Single());
            string receipt = Receipt(acc, "TaggedCustomerReceipt");
            Assert.Contains("POINTS ACCUMULATION", receipt);
            Assert.Contains("[ST]CONFIRMATION #: [/ST]" + acc["NoTransaction"], receipt);
            Assert.Contains("[ST]AMOUNT: [/ST]$52.00", receipt);
        }

        [Fact]
        public void Redemption_SpendsPointsOnCommit()
        {
            var replies = Session(LoyConfig(),
                new { TransactionType = 60, NoCard = "7000000000000003", Amount = 500, NoCheck = 73 },
                new { TransactionType = 56, NoCard = "7000000000000003" });
            var redeem = replies[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal("Points redemption: \tSUCCESS", (string)redeem["Message"]);
            Assert.Equal(500, (int)redeem["Total"]);
            Assert.Equal(300, (int)redeem["LoyPtsAvailableDollars"]);
            Assert.Contains("[ST]AMOUNT: [/ST]$5.00", Receipt(redeem, "TaggedCustomerReceipt"));
            Assert.Equal(30000, (int)replies[1]["LoyPtsAvailable"]);
        }

        [Fact]
        public void DiscountPromotions_DependOnTheAmountAndItems()
        {
            // Type 59 asks which discounts apply to a 25.00 sale holding one eligible item. Two
            // come back, and they are checked by position.
            var promos = Session(LoyConfig(), new
            {
                TransactionType = 59, NoCard = "7000000000000002", Amount = 2500,
                Items = new[] { new { NoItem = "MUFFIN", Qty = 1m, Total = 500, Eligible = 1 } },
            }).Single();
            Assert.Equal(1, (int)promos["Result"]);
            var discounts = promos["DiscountsList"]["Discounts"].ToList();
            Assert.Equal(2, discounts.Count);
            Assert.Equal("10% OFF $20 AND MORE", (string)discounts[0]["Description"]);
            Assert.Equal(1501, (int)discounts[0]["Discount"]);
            Assert.Equal("1000", (string)discounts[0]["Value"]);
            Assert.Equal(2, (int)discounts[1]["Type"]);
            Assert.Equal("200", (string)discounts[1]["Value"]);
        }

        [Fact]
        public void RewardRedemption_ConsumesTheRewardOnce()
        {
            // A 50.00 accumulation on card 2 yields exactly one reward, whose code the next
            // session redeems twice.
            var acc = Session(LoyConfig(), new { TransactionType = 55, NoCard = "7000000000000002", Amount = 5000, NoCheck = 74 }).Single();
            string reward = (string)acc["RewardsList"]["Rewards"].Single()["Reward"];
            var replies = Session(LoyConfig(),
                new { TransactionType = 62, NoCard = "7000000000000002", Reward = reward },
                new { TransactionType = 62, NoCard = "7000000000000002", Reward = reward });
            Assert.Equal(1, (int)replies[0]["Result"]);
            // The reward's description comes back in LastName.
            Assert.Equal("FREE COFFEE", (string)replies[0]["LastName"]);
            Assert.Matches(@"^\d+$", (string)replies[0]["NoTransaction"]);
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.EndsWith("Reward not available (9)", (string)replies[1]["Message"]);
        }

        [Theory]
        [InlineData(58, 55)]
        [InlineData(66, 60)]
        public void LoyaltyCancels_ReverseThePoints(int cancel, int original)
        {
            // Card 1 starts at 2500. The original transaction moves it by 10.00, and the cancel
            // brings LoyPtsAvailableDollars back to 2500.
            var first = Session(LoyConfig(), new { TransactionType = original, NoCard = "7000000000000001", Amount = 1000, NoCheck = 75 }).Single();
            Assert.Equal(1, (int)first["Result"]);
            var replies = Session(LoyConfig(),
                new { TransactionType = cancel, NoCard = "7000000000000001", NoTransaction = (string)first["NoTransaction"], NoCheck = 75 },
                new { TransactionType = 56, NoCard = "7000000000000001" },
                new { TransactionType = cancel, NoCard = "7000000000000001", NoTransaction = (string)first["NoTransaction"], NoCheck = 75 });
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(1000, (int)replies[0]["Total"]);
            Assert.Equal(2500, (int)replies[1]["LoyPtsAvailableDollars"]);
            Assert.Equal(0, (int)replies[2]["Result"]);
            Assert.EndsWith("Transaction already cancelled (13)", (string)replies[2]["Message"]);
        }

        [Fact]
        public void LoyaltyMistakes_AreAnsweredWithTheHostsText()
        {
            var replies = Session(LoyConfig(0),
                new { TransactionType = 56, NoCard = "7000000000000404" },
                new { TransactionType = 60, NoCard = "7000000000000004", Amount = 500, NoCheck = 76 });
            Assert.Equal(0, (int)replies[0]["Result"]);
            // In language 0, an unknown card and a redemption on card 4, seeded with 0 points, get
            // French labels with the stub's texts.
            Assert.Equal("Solde: \tCarte inexistante (3)", (string)replies[0]["Message"]);
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("Rachat de points: \tAUCUN MONTANT DISPONIBLE", (string)replies[1]["Message"]);
        }

        [Fact]
        public void GiftMistakes_AreAnsweredWithTheHostsText()
        {
            var french = Session(GcConfig(0), new { TransactionType = 34, NoCard = "6200000000000404" }).Single();
            Assert.Equal(0, (int)french["Result"]);
            Assert.Equal("Solde: \tCarte inexistante (3)", (string)french["Message"]);
            var wrongPassword = Session(GcConfig(password: "nope"), new { TransactionType = 34, NoCard = "6200000000000001" }).Single();
            Assert.Equal(0, (int)wrongPassword["Result"]);
            // The wrong password shows up only on the transaction, with the host's code after its
            // text.
            Assert.Equal("Balance: \tInvalid merchant or password (401)", (string)wrongPassword["Message"]);
        }
    }
}
