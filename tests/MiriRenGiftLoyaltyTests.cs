using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>One MiriRen for the gift-card and loyalty provider tests below.</summary>
    [CollectionDefinition("MiriRen gift and loyalty")]
    public class MiriRenGiftLoyaltyCollection : ICollectionFixture<MiriRenGateway> { }

    /// <summary>A stand-in of stubs/ run under Mono on a free port until the tests end.</summary>
    public abstract class StandIn : IDisposable
    {
        public readonly int Port = TestSupport.FreePort();
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        protected StandIn(string name, string seed)
        {
            string pfx = System.IO.Path.Combine(TestSupport.TlsFolder(), "localhost.pfx");
            var ready = new ManualResetEventSlim();
            process = TestSupport.StartMono(TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe"), Port + " " + pfx + " test " + seed, System.IO.Path.GetTempPath(), true);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); ready.Set(); };
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(20000), name + " did not start");
        }

        /// <summary>Whether the stand-in printed the line within a few seconds (it prints what it did).</summary>
        public bool Printed(string line)
        {
            for (var until = DateTime.Now.AddSeconds(5); DateTime.Now < until; Thread.Sleep(50))
                lock (output)
                    if (output.ToString().Split('\n').Any(l => l.TrimEnd('\r') == line))
                        return true;
            return false;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(5000);
        }
    }

    public abstract class GiftLoyaltyTests
    {
        protected readonly MiriRenGateway gateway;

        protected GiftLoyaltyTests(MiriRenGateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>Runs the configuration message then the requests on a lane; returns the replies after the configuration's.</summary>
        protected List<JObject> Session(string config, params string[] requests)
        {
            var lines = gateway.Pos(3, new[] { config }.Concat(requests).ToArray());
            var configReply = MiriRenGateway.Reply(lines[1]);
            Assert.Equal(1, (int)configReply["Result"]);
            return lines.Skip(2).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>The receipt lines of a tagged receipt, tags left out.</summary>
        protected static string[] Receipt(JObject reply, string field = "TaggedCustomerReceipt")
        {
            string text = string.Concat(reply[field]["Chunks"].Select(c => (string)c));
            return Regex.Split(Regex.Replace(text, @"\[/?[A-Z]+\]", m => m.Value == "[CR]" ? "\n" : ""), "\n").Where(l => l.Length > 0).ToArray();
        }
    }

    public sealed class SeeMyAppsStandIn : StandIn
    {
        public SeeMyAppsStandIn() : base("SeeMyApps",
            "T:ACT-BAL:pw-bal:TRM-BAL T:ACT-INIT:pw-init:TRM-INIT T:ACT-STATE:pw-state:TRM-STATE T:ACT-POS:pw-pos:TRM-POS T:ACT-GC:pw-gc:TRM-GC " +
            "C:7000000000000001:1500:0.01:0 C:7000000000000002:800:0.02:0 C:7000000000000003:300:0.01:0 C:7000000000000004:1000:0.01:0 C:7000000000000005:400:0.01:0 " +
            "C:6000000000000001:0:0.01:50.00 C:6000000000000002:0:0.01:10.00 C:6000000000000003:0:0.01:20.00 C:6000000000000004:0:0.01:30.00")
        { }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenSeeMyAppsTests : GiftLoyaltyTests, IClassFixture<SeeMyAppsStandIn>
    {
        readonly SeeMyAppsStandIn sma;

        public MiriRenSeeMyAppsTests(MiriRenGateway gateway, SeeMyAppsStandIn sma) : base(gateway)
        {
            this.sma = sma;
        }

        string Loy(string activation, string password, int language = 1) =>
            "{\"TransactionType\": 51, \"Acquirer\": 2003, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("sma") + "\", \"LOY_Host1\": \"localhost\", \"LOY_Port1\": " + sma.Port +
            ", \"LOY_UserId\": \"" + activation + "\", \"LOY_UserPw\": \"" + password + "\", \"LOY_Timeout\": 3000}";

        string Gc(int language = 1) =>
            "{\"TransactionType\": 32, \"Acquirer\": 1004, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("sma") + "\", \"GC_Host1\": \"localhost\", \"GC_Port1\": " + sma.Port +
            ", \"GC_UserId\": \"TRM-GC\", \"GC_Timeout\": 3000}";

        [Fact]
        public void LoyaltyInit_ActivatesTheTerminal_AndAWrongPasswordGetsTheServiceText()
        {
            var replies = Session(Loy("ACT-INIT", "pw-init"), "{\"TransactionType\": 92}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[0]["Message"]);
            Assert.Matches(@"^TRM7\d{3}$", (string)replies[0]["SmaTerminalId"]);

            var refused = Session(Loy("ACT-INIT", "wrong", 0), "{\"TransactionType\": 92}")[0];
            Assert.Equal(0, (int)refused["Result"]);
            Assert.Equal("SEEMYAPPS\r\n\r\n\r\nCode d'erreur: 201\r\n\r\nIdentifiant d'activation ou mot de passe invalide\r\n\r\n", (string)refused["Message"]);
        }

        [Fact]
        public void LoyaltyState_WithTheTerminal_ThenAfterItsDeactivation_ReactivatesAndRetries()
        {
            var replies = Session(Loy("ACT-STATE", "pw-state"),
                "{\"TransactionType\": 50, \"TerminalId\": \"TRM-STATE\"}",
                "{\"TransactionType\": 92}",
                // TRM-STATE is deactivated by the activation above: 2101, re-activation, then the retry.
                "{\"TransactionType\": 50, \"TerminalId\": \"TRM-STATE\"}",
                "{\"TransactionType\": 50, \"TerminalId\": \"NO-SUCH\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(1, (int)replies[2]["Result"]);
            Assert.Equal(1, (int)replies[3]["Result"]);
        }

        [Fact]
        public void LoyaltyBalance_ActivatesForItsTerminal_AndAnswersPointsAndTheirValue()
        {
            var balance = Session(Loy("ACT-BAL", "pw-bal"), "{\"TransactionType\": 52, \"NoCard\": \"M7000000000000002\"}")[0];
            Assert.Equal(1, (int)balance["Result"]);
            Assert.Equal("SUCCESS", (string)balance["Message"]);
            Assert.Equal(800, (int)balance["LoyPtsAvailable"]);
            Assert.Equal(1600, (int)balance["LoyPtsAvailableDollars"]);
            Assert.Equal(1600, (int)balance["LoyPtsTotal"]);
            Assert.Equal(new[] { "SEEMYAPPS", "****0002", "POINTS BALANCE: 800", "VALUE: 16.00 $", "GIFT BALANCE: 0.00 $" }, Receipt(balance));
        }

        [Fact]
        public void LoyaltyRedeem_CapsAtTheRequest_AndEarnsOnTheRest()
        {
            var redeem = Session(Loy("ACT-POS", "pw-pos", 0),
                "{\"TransactionType\": 60, \"NoCard\": \"7000000000000001\", \"TerminalId\": \"TRM-POS\", \"Amount\": 500, \"TotalBeforeTaxes\": 2000, \"TotalAmount\": 2300, \"Items\": [{\"NoItem\": \"123\", \"Qty\": 1, \"Total\": 2000}]}")[0];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal("SUCCÈS", (string)redeem["Message"]);
            Assert.Equal(500, (int)redeem["Total"]);
            Assert.Equal(500, (int)redeem["LoyPtsRedeemed"]);
            Assert.Equal(15, (int)redeem["LoyPtsEarned"]);
            Assert.Equal(1500, (int)redeem["LoyPtsBefore"]);
            Assert.Equal(1015, (int)redeem["LoyPtsTotal"]);
            string number = (string)redeem["NoTransaction"];
            Assert.Matches(@"^5\d{5}$", number);
            Assert.Equal(new[] { "SEEMYAPPS", "****0001", "POINTS ÉCHANGÉS: 500", "MONTANT ÉCHANGÉ: 5.00 $", "POINTS GAGNÉS: 15", "TRANSACTION: " + number, "NOUVEAU SOLDE: 1015" }, Receipt(redeem));
        }

        [Fact]
        public void LoyaltyReward_AddsAPointADollarBeforeTaxes()
        {
            var reward = Session(Loy("ACT-POS", "pw-pos"),
                "{\"TransactionType\": 55, \"NoCard\": \"7000000000000003\", \"TerminalId\": \"TRM-POS\", \"Amount\": 4599, \"TotalBeforeTaxes\": 4000, \"TotalAmount\": 4599}")[0];
            Assert.Equal(1, (int)reward["Result"]);
            Assert.Equal(40, (int)reward["LoyPtsEarned"]);
            Assert.Equal(300, (int)reward["LoyPtsBefore"]);
            Assert.Equal(340, (int)reward["LoyPtsTotal"]);
            Assert.Equal(4599, (int)reward["Total"]);
            Assert.Contains("POINTS EARNED: 40", Receipt(reward));
        }

        [Fact]
        public void LoyaltyRedeemRefund_ReturnsThePointsPaid_AndTakesBackThoseEarned()
        {
            var refund = Session(Loy("ACT-POS", "pw-pos"),
                "{\"TransactionType\": 83, \"NoCard\": \"7000000000000004\", \"TerminalId\": \"TRM-POS\", \"Amount\": 300, \"TotalBeforeTaxes\": 1300, \"TotalAmount\": 1495}")[0];
            Assert.Equal(1, (int)refund["Result"]);
            Assert.Equal(300, (int)refund["Total"]);
            Assert.Equal(10, (int)refund["LoyPtsEarned"]);
            Assert.Equal(1000, (int)refund["LoyPtsBefore"]);
            Assert.Equal(1290, (int)refund["LoyPtsTotal"]);
            Assert.Contains("POINTS RETURNED: 300", Receipt(refund));
        }

        [Fact]
        public void LoyaltyVoid_ReversesTheReward_AndARepeatIsAlreadyVoided()
        {
            string terms = "\"NoCard\": \"7000000000000005\", \"TerminalId\": \"TRM-POS\"";
            var reward = Session(Loy("ACT-POS", "pw-pos"), "{\"TransactionType\": 55, " + terms + ", \"Amount\": 2500, \"TotalBeforeTaxes\": 2500, \"TotalAmount\": 2500}")[0];
            string number = (string)reward["NoTransaction"];
            var replies = Session(Loy("ACT-POS", "pw-pos"),
                "{\"TransactionType\": 58, " + terms + ", \"Amount\": 2500, \"NoTransaction\": \"" + number + "\"}",
                "{\"TransactionType\": 66, " + terms + ", \"Amount\": 2500, \"NoTransaction\": \"" + number + "\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(425, (int)replies[0]["LoyPtsBefore"]);
            Assert.Equal(400, (int)replies[0]["LoyPtsTotal"]);
            Assert.Contains("VOID OF " + number, Receipt(replies[0]));
            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("sma: Transaction already voided", (string)replies[1]["Message"]);
        }

        [Fact]
        public void GiftState_AndBalance_AndAnUnknownCard()
        {
            var replies = Session(Gc(0),
                "{\"TransactionType\": 49}",
                "{\"TransactionType\": 34, \"NoCard\": \"6000000000000001\"}",
                "{\"TransactionType\": 34, \"NoCard\": \"6999999999999999\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCÈS", (string)replies[0]["Message"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(5000, (int)replies[1]["Amount"]);
            Assert.Contains("SOLDE CARTE-CADEAU: 50.00 $", Receipt(replies[1]));
            Assert.Equal(0, (int)replies[2]["Result"]);
            Assert.Equal("SEEMYAPPS\r\n\r\n\r\nCode d'erreur: 3001\r\n\r\nCarte introuvable\r\n\r\n", (string)replies[2]["Message"]);
        }

        [Fact]
        public void GiftLoad_AddsTheAmount()
        {
            var load = Session(Gc(), "{\"TransactionType\": 39, \"NoCard\": \"6000000000000002\", \"Amount\": 2575}")[0];
            Assert.Equal(1, (int)load["Result"]);
            Assert.Equal(2575, (int)load["Amount"]);
            Assert.Equal(3575, (int)load["Amount2"]);
            Assert.Matches(@"^5\d{5}$", (string)load["NoTransaction"]);
            Assert.Equal(new[] { "SEEMYAPPS", "****0002", "LOAD: 25.75 $", "TRANSACTION: " + load["NoTransaction"], "NEW BALANCE: 35.75 $" }, Receipt(load));
        }

        [Fact]
        public void GiftWithdrawal_TakesWhatRemains_ThenItsRefundAndVoid()
        {
            var replies = Session(Gc(),
                "{\"TransactionType\": 40, \"NoCard\": \"6000000000000003\", \"Amount\": 2500}",
                "{\"TransactionType\": 48, \"NoCard\": \"6000000000000003\", \"Amount\": 500}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(2000, (int)replies[0]["Amount"]);
            Assert.Equal(0, (int)replies[0]["Amount2"]);
            Assert.Contains("WITHDRAWAL: 20.00 $", Receipt(replies[0]));
            Assert.Equal(500, (int)replies[1]["Amount"]);
            Assert.Equal(500, (int)replies[1]["Amount2"]);

            var voided = Session(Gc(), "{\"TransactionType\": 35, \"NoCard\": \"6000000000000003\", \"Amount\": 2000, \"NoTransaction\": \"" + replies[0]["NoTransaction"] + "\"}")[0];
            Assert.Equal(1, (int)voided["Result"]);
            Assert.Equal(2000, (int)voided["Amount"]);
            Assert.Equal(2500, (int)voided["Amount2"]);
            Assert.Contains("VOID OF " + replies[0]["NoTransaction"], Receipt(voided));
        }
    }

    public sealed class WinWinStandIn : StandIn
    {
        public WinWinStandIn() : base("WinWin", "ww-token M:42 " +
            "P:1001:42:5550001:5145551234:ann@example.com:Ann:Smith:fr:500 P:1002:42:5550002:4185550000:bob@example.com:Bob:Roy:en:120 P:1003:42:5550003:8195550000:cy@example.com:Cy:Tremblay:en:40 " +
            "\"K:71:1001:C71:1:5:5 $ off\" \"K:72:1001:C72:0:12.5:12.5 % off\" \"K:73:1001:C73:2:9.99:Fixed price\" \"K:81:1003:C81:1:2:2 $ off\"")
        { }
    }

    [Collection("MiriRen gift and loyalty")]
    public class MiriRenWinWinTests : GiftLoyaltyTests, IClassFixture<WinWinStandIn>
    {
        readonly WinWinStandIn winWin;

        public MiriRenWinWinTests(MiriRenGateway gateway, WinWinStandIn winWin) : base(gateway)
        {
            this.winWin = winWin;
        }

        string Loy(int language = 1, string token = "ww-token", string merchant = "42") =>
            "{\"TransactionType\": 51, \"Acquirer\": 2998, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("winwin") + "\", \"LOY_Host1\": \"localhost:" + winWin.Port +
            "\", \"LOY_UserId\": \"" + merchant + "\", \"LOY_UserPw\": \"" + token + "\", \"LOY_Branch\": \"3\", \"LOY_Timeout\": 3000}";

        [Fact]
        public void Ping_LoyaltyAndGiftCard_ReachTheMerchant_AndAWrongTokenIsRefused()
        {
            Assert.Equal(1, (int)Session(Loy(), "{\"TransactionType\": 50}")[0]["Result"]);
            var gc = Session("{\"TransactionType\": 32, \"Acquirer\": 1999, \"Language\": 0, \"LogPath\": \"" + gateway.LogPath("winwin") + "\", \"GC_Host1\": \"localhost:" + winWin.Port +
                "\", \"GC_UserId\": \"42\", \"GC_Token\": \"ww-token\", \"GC_Timeout\": 3000}", "{\"TransactionType\": 49}")[0];
            Assert.Equal(1, (int)gc["Result"]);
            Assert.Equal("SUCCÈS", (string)gc["Message"]);

            var refused = Session(Loy(0, "stale-token"), "{\"TransactionType\": 50}")[0];
            Assert.Equal(0, (int)refused["Result"]);
            Assert.Equal("MEMBRE NON TROUVE", (string)refused["Message"]);
        }

        [Theory]
        [InlineData(1, "5550001")]
        [InlineData(2, "5145551234")]
        [InlineData(3, "ann@example.com")]
        public void Search_FindsTheMemberByNumberPhoneOrEmail(int searchType, string value)
        {
            var found = Session(Loy(), "{\"TransactionType\": 41, \"SearchType\": " + searchType + ", \"SearchString\": \"" + value + "\"}")[0];
            Assert.Equal(1, (int)found["Result"]);
            Assert.Equal("SUCCESS", (string)found["Message"]);
            var profile = found["ProfilesList"]["Profiles"].Single();
            Assert.Equal(1, (int)found["ProfilesList"]["NbProfiles"]);
            Assert.Equal("5550001", (string)profile["NoCard"]);
            Assert.Equal("ANN SMITH", (string)profile["Name"]);
            Assert.Equal("514-555-1234", (string)profile["Phone"]);
            Assert.Equal(0, (int)profile["Language"]);
        }

        [Fact]
        public void Search_AnUnknownMember_IsNotFound()
        {
            var missing = Session(Loy(0), "{\"TransactionType\": 41, \"SearchType\": 1, \"SearchString\": \"5559999\"}")[0];
            Assert.Equal(0, (int)missing["Result"]);
            Assert.Equal("MEMBRE NON TROUVE", (string)missing["Message"]);
        }

        [Fact]
        public void CouponsList_GivesTheMembersDiscounts_WithoutFixedPrices()
        {
            var list = Session(Loy(), "{\"TransactionType\": 59, \"NoCard\": \"M5550001\"}")[0];
            Assert.Equal(1, (int)list["Result"]);
            Assert.Equal(2, (int)list["DiscountsList"]["DiscountCount"]);
            var discounts = list["DiscountsList"]["Discounts"].ToArray();
            Assert.Equal(new[] { 71, 72 }, discounts.Select(d => (int)d["Discount"]));
            Assert.Equal(new[] { "5 $ off", "12.5 % off" }, discounts.Select(d => (string)d["Description"]));
            Assert.Equal(new[] { 1, 2 }, discounts.Select(d => (int)d["Type"]));
            Assert.Equal(new[] { "500", "1250" }, discounts.Select(d => (string)d["Value"]));
        }

        [Fact]
        public void AddPoints_ByAmount_AddsAPointADollar()
        {
            var added = Session(Loy(), "{\"TransactionType\": 44, \"NoCard\": \"5550002\", \"Amount\": 1275}")[0];
            Assert.Equal(1, (int)added["Result"]);
            Assert.Equal("SUCCESS", (string)added["Message"]);
            Assert.True(winWin.Printed("member 1002: +12 points = 132"));
        }

        [Fact]
        public void AddPoints_ByProducts_UsesTheCoupon()
        {
            var replies = Session(Loy(),
                "{\"TransactionType\": 44, \"NoCard\": \"5550003\", \"CouponId\": 81, \"Items\": [{\"NoItem\": \"A1\", \"Desc\": \"Coffee\", \"Qty\": 3, \"Price\": 325, \"Total\": 975}]}",
                "{\"TransactionType\": 59, \"NoCard\": \"5550003\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.True(winWin.Printed("member 1003: +9 points = 49, coupon 81 used"));
            Assert.Equal("", (string)replies[1]["DiscountsList"]);
        }
    }
}
