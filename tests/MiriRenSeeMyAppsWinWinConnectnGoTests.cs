/*
 * Tests MiriRen against three gift-card and loyalty stubs, each started by a class fixture on its
 * own free port and seeded from a command-line string. All three test classes share one
 * MiriRenGateway through an xUnit collection, so their tests do not run in parallel with each
 * other. GiftLoyaltyTests.Session sends a configuration message and then the requests down lane 3,
 * and fails unless the configuration is accepted; Receipt flattens a tagged customer receipt into
 * plain lines. Many tests chain sessions: a NoTransaction from one reply feeds a later void,
 * cancel, release or completion, and balances read before and after a request show what it
 * changed. Stub state carries over between tests, so where a card is shared, a test compares
 * against a balance it read itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>One MiriRen for the gift-card and loyalty provider tests below.</summary>
    [CollectionDefinition("MiriRen SeeMyApps, WinWin and ConnectnGo")]
    public class MiriRenSeeMyAppsWinWinConnectnGoCollection : ICollectionFixture<MiriRenGateway> { }

    /// <summary>A stand-in of stubs/ on a free port with the run's localhost certificate, password "test".</summary>
    public abstract class LoyaltyServiceStandIn : GiftLoyaltyStandIn
    {
        /// <summary>
        /// Chosen once per stub; the configuration builders send it as the host's port.
        /// </summary>
        public readonly int Port = TestSupport.FreePort();

        protected LoyaltyServiceStandIn(string name, string seed)
        {
            // Launch is given the port, the Pfx path, the password test and the seed. A null
            // result fails the assertion in this constructor, so the fixture cannot be built.
            Assert.NotNull(Launch(name, Port + " " + Pfx + " test " + seed));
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
            // Every session uses lane 3. lines[0] is skipped, and lines[1] answers the
            // configuration and must have Result 1 or the test stops here.
            var lines = gateway.Pos(3, new[] { config }.Concat(requests).ToArray());
            var configReply = MiriRenGateway.Reply(lines[1]);
            Assert.Equal(1, (int)configReply["Result"]);
            // Index 0 of the returned list answers the first request.
            return lines.Skip(2).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>The receipt lines of a tagged receipt, tags left out and runs of spaces made one.</summary>
        protected static string[] Receipt(JObject reply)
        {
            // All chunks are joined into one string before any tag is handled.
            string text = string.Concat(reply["TaggedCustomerReceipt"]["Chunks"].Select(c => (string)c));
            // [CR] becomes a line break, and every other bracketed upper-case tag, opening or
            // closing, is dropped. Empty lines are removed and runs of spaces shrink to one, so
            // [B]POINTS BALANCE:[/B]   800[CR] gives POINTS BALANCE: 800.
            return Regex.Split(Regex.Replace(text, @"\[/?[A-Z]+\]", m => m.Value == "[CR]" ? "\n" : ""), "\n").Where(l => l.Length > 0).Select(l => Regex.Replace(l, " {2,}", " ")).ToArray();
        }
    }

    public sealed class SeeMyAppsStandIn : LoyaltyServiceStandIn
    {
        /// <summary>
        /// The seed first lists terminals as activation id, password and terminal, the values Loy
        /// and TerminalId send below. It then lists the cards whose balances the tests assert, so
        /// changing a seed value changes the expected results.
        /// </summary>
        public SeeMyAppsStandIn() : base("SeeMyApps",
            "T:ACT-BAL:pw-bal:TRM-BAL T:ACT-INIT:pw-init:TRM-INIT T:ACT-STATE:pw-state:TRM-STATE T:ACT-POS:pw-pos:TRM-POS T:ACT-GC:pw-gc:TRM-GC " +
            "C:7000000000000001:1500:0.01:0 C:7000000000000002:800:0.02:0 C:7000000000000003:300:0.01:0 C:7000000000000004:1000:0.01:0 C:7000000000000005:400:0.01:0 " +
            "C:6000000000000001:0:0.01:50.00 C:6000000000000002:0:0.01:10.00 C:6000000000000003:0:0.01:20.00 C:6000000000000004:0:0.01:30.00 C:%B6000000000000005^MARTIN/MARY^3012?:0:0.01:15.00")
        { }
    }

    [Collection("MiriRen SeeMyApps, WinWin and ConnectnGo")]
    public class MiriRenSeeMyAppsTests : GiftLoyaltyTests, IClassFixture<SeeMyAppsStandIn>
    {
        readonly SeeMyAppsStandIn sma;

        public MiriRenSeeMyAppsTests(MiriRenGateway gateway, SeeMyAppsStandIn sma) : base(gateway)
        {
            this.sma = sma;
        }

        /// <summary>
        /// Builds the loyalty configuration; both builders log to the same sma file.
        /// </summary>
        string Loy(string activation, string password, int language = 1) =>
            "{\"TransactionType\": 51, \"Acquirer\": 2003, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("sma") + "\", \"LOY_Host1\": \"localhost\", \"LOY_Port1\": " + sma.Port +
            ", \"LOY_UserId\": \"" + activation + "\", \"LOY_UserPw\": \"" + password + "\", \"LOY_Timeout\": 3000}";

        /// <summary>
        /// Builds the gift-card configuration. The terminal defaults to TRM-GC, and one test passes
        /// a terminal the seed lacks.
        /// </summary>
        string Gc(int language = 1, string terminal = "TRM-GC") =>
            "{\"TransactionType\": 32, \"Acquirer\": 1004, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("sma") + "\", \"GC_Host1\": \"localhost\", \"GC_Port1\": " + sma.Port +
            ", \"GC_UserId\": \"" + terminal + "\", \"GC_Timeout\": 3000}";

        [Fact]
        public void LoyaltyInit_ActivatesTheTerminal_AndAWrongPasswordGetsTheServiceText()
        {
            var replies = Session(Loy("ACT-INIT", "pw-init"), "{\"TransactionType\": 92}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCESS", (string)replies[0]["Message"]);
            // The terminal id handed out is TRM7 followed by three more digits.
            Assert.Matches(@"^TRM7\d{3}$", (string)replies[0]["SmaTerminalId"]);

            // With language 0, the refusal's Message is the service's own French error text for
            // code 201, including its CR LF line breaks.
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
            // All four requests succeed, including the one for a terminal id that is not in the
            // seed.
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(1, (int)replies[2]["Result"]);
            Assert.Equal(1, (int)replies[3]["Result"]);
        }

        [Fact]
        public void LoyaltyBalance_ActivatesForItsTerminal_AndAnswersPointsAndTheirValue()
        {
            // The leading M is removed before the card is looked up. The card has 800 points worth
            // 16.00, two cents a point, and no gift balance.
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
            // Card ...0001 starts with 1500 points; 500 are redeemed for 5.00. Points are earned
            // on 2000 - 500 = 1500 before taxes, which is 15, so the total is 1500 - 500 + 15 =
            // 1015.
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
            // This stub's transaction numbers have six digits and start with 5.
            Assert.Matches(@"^5\d{5}$", number);
            Assert.Equal(new[] { "SEEMYAPPS", "****0001", "POINTS ÉCHANGÉS: 500", "MONTANT ÉCHANGÉ: 5.00 $", "POINTS GAGNÉS: 15", "TRANSACTION: " + number, "NOUVEAU SOLDE: 1015" }, Receipt(redeem));
        }

        [Fact]
        public void LoyaltyReward_AddsAPointADollarBeforeTaxes()
        {
            // 4000 before taxes earns 40 points, taking the card from 300 to 340; Total echoes the
            // 4599 sent as Amount.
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
            // Card ...0004 starts at 1000. The 300 points paid come back and the 10 earned on 1300
            // - 300 = 1000 are taken away, so 1000 + 300 - 10 = 1290.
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
            // The 25.00 reward earns 25 points, taking card ...0005 from 400 to 425; the void
            // below brings it back to 400.
            var reward = Session(Loy("ACT-POS", "pw-pos"), "{\"TransactionType\": 55, " + terms + ", \"Amount\": 2500, \"TotalBeforeTaxes\": 2500, \"TotalAmount\": 2500}")[0];
            string number = (string)reward["NoTransaction"];
            // The void and the request of type 66 both quote the reward's number; the second is
            // refused with the stub's already-voided text.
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
            // One French session covers the state, a seeded card of 50.00, an unknown card, and
            // swiped track data with the M marker in front.
            var replies = Session(Gc(0),
                "{\"TransactionType\": 49}",
                "{\"TransactionType\": 34, \"NoCard\": \"6000000000000001\"}",
                "{\"TransactionType\": 34, \"NoCard\": \"6999999999999999\"}",
                "{\"TransactionType\": 34, \"NoCard\": \"M%B6000000000000005^MARTIN/MARY^3012?\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal("SUCCÈS", (string)replies[0]["Message"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(5000, (int)replies[1]["Amount"]);
            Assert.Contains("SOLDE CARTE-CADEAU: 50.00 $", Receipt(replies[1]));
            Assert.Equal(0, (int)replies[2]["Result"]);
            // For the unknown card, the Message is the service's French error text for code 3001.
            Assert.Equal("SEEMYAPPS\r\n\r\n\r\nCode d'erreur: 3001\r\n\r\nCarte introuvable\r\n\r\n", (string)replies[2]["Message"]);
            // Swiped track data: only the leading card marker M is taken off.
            Assert.Equal(1500, (int)replies[3]["Amount"]);
        }

        [Fact]
        public void GiftState_WithATerminalTheServiceDoesNotKnow_IsRefused()
        {
            // TRM-NONE is not in the seed, so even the state request is refused, here in English.
            var state = Session(Gc(1, "TRM-NONE"), "{\"TransactionType\": 49}")[0];
            Assert.Equal(0, (int)state["Result"]);
            Assert.Equal("SEEMYAPPS\r\n\r\n\r\nError Code: 206\r\n\r\nInvalid terminal id\r\n\r\n", (string)state["Message"]);
        }

        [Fact]
        public void GiftLoad_AddsTheAmount()
        {
            // Card ...0002 holds 10.00. Loading 25.75 gives 35.75, returned in cents as Amount2.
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
            // Withdrawing 25.00 from a 20.00 card takes only 20.00 and leaves 0. The following
            // request of type 48 puts 5.00 back, so Amount2 becomes 500.
            var replies = Session(Gc(),
                "{\"TransactionType\": 40, \"NoCard\": \"6000000000000003\", \"Amount\": 2500}",
                "{\"TransactionType\": 48, \"NoCard\": \"6000000000000003\", \"Amount\": 500}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.Equal(2000, (int)replies[0]["Amount"]);
            Assert.Equal(0, (int)replies[0]["Amount2"]);
            Assert.Contains("WITHDRAWAL: 20.00 $", Receipt(replies[0]));
            Assert.Equal(500, (int)replies[1]["Amount"]);
            Assert.Equal(500, (int)replies[1]["Amount2"]);

            // Voiding the 20.00 withdrawal in a new session adds it on top of the 5.00: 500 + 2000
            // = 2500.
            var voided = Session(Gc(), "{\"TransactionType\": 35, \"NoCard\": \"6000000000000003\", \"Amount\": 2000, \"NoTransaction\": \"" + replies[0]["NoTransaction"] + "\"}")[0];
            Assert.Equal(1, (int)voided["Result"]);
            Assert.Equal(2000, (int)voided["Amount"]);
            Assert.Equal(2500, (int)voided["Amount2"]);
            Assert.Contains("VOID OF " + replies[0]["NoTransaction"], Receipt(voided));
        }
    }

    public sealed class WinWinStandIn : LoyaltyServiceStandIn
    {
        /// <summary>
        /// The seed holds the token, merchant 42, three members and four coupons. The members'
        /// starting points are what the add-points tests count up from.
        /// </summary>
        public WinWinStandIn() : base("WinWin", "ww-token M:42 " +
            "P:1001:42:5550001:5145551234:ann@example.com:Ann:Smith:fr:500 P:1002:42:5550002:4185550000:bob@example.com:Bob:Roy:en:120 P:1003:42:5550003:8195550000:cy@example.com:Cy:Tremblay:en:40 " +
            "\"K:71:1001:C71:1:5:5 $ off\" \"K:72:1001:C72:0:12.5:12.5 % off\" \"K:73:1001:C73:2:9.99:Fixed price\" \"K:81:1003:C81:1:2:2 $ off\"")
        { }
    }

    [Collection("MiriRen SeeMyApps, WinWin and ConnectnGo")]
    public class MiriRenWinWinTests : GiftLoyaltyTests, IClassFixture<WinWinStandIn>
    {
        readonly WinWinStandIn winWin;

        public MiriRenWinWinTests(MiriRenGateway gateway, WinWinStandIn winWin) : base(gateway)
        {
            this.winWin = winWin;
        }

        /// <summary>
        /// The merchant goes in LOY_UserId and the token in LOY_UserPw; tests change the token to
        /// get a refusal.
        /// </summary>
        string Loy(int language = 1, string token = "ww-token", string merchant = "42") =>
            "{\"TransactionType\": 51, \"Acquirer\": 2998, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("winwin") + "\", \"LOY_Host1\": \"localhost:" + winWin.Port +
            "\", \"LOY_UserId\": \"" + merchant + "\", \"LOY_UserPw\": \"" + token + "\", \"LOY_Branch\": \"3\", \"LOY_Timeout\": 3000}";

        [Fact]
        public void Ping_LoyaltyAndGiftCard_ReachTheMerchant_AndAWrongTokenIsRefused()
        {
            Assert.Equal(1, (int)Session(Loy(), "{\"TransactionType\": 50}")[0]["Result"]);
            // The gift-card side is configured inline, with GC_Token carrying the same token.
            var gc = Session("{\"TransactionType\": 32, \"Acquirer\": 1999, \"Language\": 0, \"LogPath\": \"" + gateway.LogPath("winwin") + "\", \"GC_Host1\": \"localhost:" + winWin.Port +
                "\", \"GC_UserId\": \"42\", \"GC_Token\": \"ww-token\", \"GC_Timeout\": 3000}", "{\"TransactionType\": 49}")[0];
            Assert.Equal(1, (int)gc["Result"]);
            Assert.Equal("SUCCÈS", (string)gc["Message"]);

            // An unknown token gets MEMBRE NON TROUVE in French, not a connection error.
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
            // Every search type finds the same member, so the profile checks below hold for all
            // three rows.
            var found = Session(Loy(), "{\"TransactionType\": 41, \"SearchType\": " + searchType + ", \"SearchString\": \"" + value + "\"}")[0];
            Assert.Equal(1, (int)found["Result"]);
            Assert.Equal("SUCCESS", (string)found["Message"]);
            var profile = found["ProfilesList"]["Profiles"].Single();
            Assert.Equal(1, (int)found["ProfilesList"]["NbProfiles"]);
            Assert.Equal("5550001", (string)profile["NoCard"]);
            // The member's name comes back upper-cased, the phone as 514-555-1234, and the
            // member's fr language as 0.
            Assert.Equal("ANN SMITH", (string)profile["Name"]);
            Assert.Equal("514-555-1234", (string)profile["Phone"]);
            Assert.Equal(0, (int)profile["Language"]);
        }

        [Fact]
        public void SearchAndAddPoints_ForAnUnknownMember_AreNotFound()
        {
            // Both the search and the add for 5559999 fail the same way, in French.
            var replies = Session(Loy(0), "{\"TransactionType\": 41, \"SearchType\": 1, \"SearchString\": \"5559999\"}",
                "{\"TransactionType\": 44, \"NoCard\": \"5559999\", \"Amount\": 1275}");
            Assert.All(replies, missing => Assert.Equal(0, (int)missing["Result"]));
            Assert.All(replies, missing => Assert.Equal("MEMBRE NON TROUVE", (string)missing["Message"]));
        }

        [Fact]
        public void CouponsList_GivesTheMembersDiscounts_WithoutFixedPrices()
        {
            // The card number is sent with a leading M. Of the member's three coupons, the
            // fixed-price coupon 73 is left out of the list.
            var list = Session(Loy(), "{\"TransactionType\": 59, \"NoCard\": \"M5550001\"}")[0];
            Assert.Equal(1, (int)list["Result"]);
            Assert.Equal(2, (int)list["DiscountsList"]["DiscountCount"]);
            var discounts = list["DiscountsList"]["Discounts"].ToArray();
            Assert.Equal(new[] { 71, 72 }, discounts.Select(d => (int)d["Discount"]));
            Assert.Equal(new[] { "5 $ off", "12.5 % off" }, discounts.Select(d => (string)d["Description"]));
            Assert.Equal(new[] { 1, 2 }, discounts.Select(d => (int)d["Type"]));
            // Values are cents as strings: 5 gives 500 and 12.5 gives 1250.
            Assert.Equal(new[] { "500", "1250" }, discounts.Select(d => (string)d["Value"]));
        }

        [Fact]
        public void AddPoints_ByAmount_AddsAPointADollar()
        {
            // 12.75 earns whole points only: 120 + 12 = 132, checked in the stub's printed output.
            var added = Session(Loy(), "{\"TransactionType\": 44, \"NoCard\": \"5550002\", \"Amount\": 1275}")[0];
            Assert.Equal(1, (int)added["Result"]);
            Assert.Equal("SUCCESS", (string)added["Message"]);
            Assert.True(winWin.Printed("member 1002: +12 points = 132"));
        }

        [Fact]
        public void AddPoints_ByProducts_UsesTheCoupon()
        {
            // Three coffees at 3.25 make 9.75, which earns 9 points: 40 + 9 = 49. Coupon 81 is
            // used up, and the empty discount list that follows comes back as an empty string
            // rather than an object.
            var replies = Session(Loy(),
                "{\"TransactionType\": 44, \"NoCard\": \"5550003\", \"CouponId\": 81, \"Items\": [{\"NoItem\": \"A1\", \"Desc\": \"Coffee\", \"Qty\": 3, \"Price\": 325, \"Total\": 975}]}",
                "{\"TransactionType\": 59, \"NoCard\": \"5550003\"}");
            Assert.Equal(1, (int)replies[0]["Result"]);
            Assert.True(winWin.Printed("member 1003: +9 points = 49, coupon 81 used"));
            Assert.Equal("", (string)replies[1]["DiscountsList"]);
        }
    }

    public sealed class ConnectnGoStandIn : LoyaltyServiceStandIn
    {
        /// <summary>
        /// The first entry matches the login that Loy sends. The rest seed wallets with credits,
        /// bonuses, benefits and pre-purchased items, whose amounts the tests assert.
        /// </summary>
        public ConnectnGoStandIn() : base("ConnectnGo", "U:7:cs-secret:pos@shop:pw1:12 " +
            "W:1000001:501:Marie:Tremblay C:1000001:1:Credits:25.00 C:1000001:2:Bonus:5.00 I:1000001:61:1001:Coffee:2 \"B:1000001:31:10% off:41:0.1:0:3:2001\" \"B:1000001:32:2$ off:42:0:2:1:2002\" " +
            "W:1000002:502:Luc:Gagnon \"B:1000002:33:Free muffin:43:0:3.5:2:2003\" W:1000003:503:Eve:Roy I:1000003:62:1002:Tea:1 " +
            "W:1000004:504:Max:Roy C:1000004:1:Credits:40.00 W:1000005:505:Ana:Roy C:1000005:1:Credits:30.00 W:1000006:506:Ivo:Roy C:1000006:1:Credits:30.00 " +
            "W:1000007:507:Zoe:Roy C:1000007:1:Credits:20.00 W:1000008:508:Guy:Roy C:1000008:1:Credits:8.29")
        { }
    }

    [Collection("MiriRen SeeMyApps, WinWin and ConnectnGo")]
    public class MiriRenConnectnGoTests : GiftLoyaltyTests, IClassFixture<ConnectnGoStandIn>
    {
        readonly ConnectnGoStandIn cng;

        public MiriRenConnectnGoTests(MiriRenGateway gateway, ConnectnGoStandIn cng) : base(gateway)
        {
            this.cng = cng;
        }

        /// <summary>
        /// The password is the only login value the tests change, to get a connection error.
        /// </summary>
        string Loy(int language = 1, string password = "pw1") =>
            "{\"TransactionType\": 51, \"Acquirer\": 2002, \"Language\": " + language + ", \"LogPath\": \"" + gateway.LogPath("cng") + "\", \"LOY_Host1\": \"localhost:" + cng.Port +
            "\", \"LOY_Branch\": \"7\", \"LOY_ClientSecret\": \"cs-secret\", \"LOY_UserId\": \"pos@shop\", \"LOY_UserPw\": \"" + password + "\", \"LOY_TenantID\": 12, \"LOY_Timeout\": 3000}";

        /// <summary>
        /// Every balance request puts ; in front of the card number.
        /// </summary>
        static string Balance(string card) => "{\"TransactionType\": 56, \"NoCard\": \";" + card + "\"}";

        [Fact]
        public void State_LogsIn_AndAWrongPasswordIsAConnectionError()
        {
            var state = Session(Loy(), "{\"TransactionType\": 50}")[0];
            Assert.Equal(1, (int)state["Result"]);
            Assert.Equal("SUCCESS", (string)state["Message"]);
            var refused = Session(Loy(0, "stale"), "{\"TransactionType\": 50}")[0];
            Assert.Equal(0, (int)refused["Result"]);
            Assert.Equal("ERREUR DE CONNEXION", (string)refused["Message"]);
        }

        [Fact]
        public void RedemptionTypes_AreAnsweredByTheGateway_WithTheInvoiceAsReference()
        {
            var redemption = Session(Loy(0), "{\"TransactionType\": 60, \"NoCard\": \";1000001\", \"Amount\": 500, \"NoCheck\": 4321}")[0];
            Assert.Equal(1, (int)redemption["Result"]);
            Assert.Equal("SUCCÈS", (string)redemption["Message"]);
            // The invoice number sent as NoCheck comes back as the NoTransaction.
            Assert.Equal("4321", (string)redemption["NoTransaction"]);
        }

        [Fact]
        public void Balance_GivesTheWallet_ItsBenefitsAndItems_AndAnUnknownCardHasNoRecord()
        {
            var replies = Session(Loy(), Balance("1000001"), Balance("1999999"));
            var balance = replies[0];
            Assert.Equal(1, (int)balance["Result"]);
            // Only the 25.00 of Credits counts, giving 2500 cents; the 5.00 Bonus is not included
            // in this figure.
            Assert.Equal(2500, (int)balance["LoyPtsAvailableDollars"]);
            Assert.Equal("Marie Tremblay", (string)balance["LastName"]);
            Assert.Equal("https://localhost/avatars/501.png", (string)balance["Photo"]);
            Assert.Equal(new[] { "41:10% off", "42:2$ off" }, balance["ProgressList"]["Progresses"].Select(p => p["Id"] + ":" + p["Name"]));
            Assert.Equal(2, (int)balance["RewardsList"]["RewardCount"]);
            // The one seeded item with quantity 2 appears as two rewards, both checked against the
            // same item 1001 and reward 61.
            Assert.All(balance["RewardsList"]["Rewards"], r => Assert.Equal("1001/61/Coffee", r["Item"] + "/" + r["Reward"] + "/" + r["Description"]));
            var receipt = Receipt(balance);
            // Skip(1) drops the receipt's first line. Each benefit and its quantity come out
            // joined together, as in 10% off3.
            Assert.Equal(new[] { "CARD INFO", "Marie Tremblay", "1000001", "BALANCE - $25", "BENEFITSQTY", "10% off3", "2$ off1", "PRE-PURCHASED ITEMSQTY", "Coffee2", "CUSTOMER COPY" }, receipt.Skip(1));

            Assert.Equal(0, (int)replies[1]["Result"]);
            Assert.Equal("NO RECORDS FOUND", (string)replies[1]["Message"]);
            // Even for a card with no record, Photo comes back as an empty string.
            Assert.Equal("", (string)replies[1]["Photo"]);
        }

        [Fact]
        public void DiscountsList_ApplyAndRelease_TakeAndGiveBackTheBenefit()
        {
            // The session lists the discounts, applies one Free muffin, then lists again, so the
            // quantity goes from 2 to 1.
            var replies = Session(Loy(0), "{\"TransactionType\": 59, \"NoCard\": \";1000002\"}",
                "{\"TransactionType\": 85, \"NoCard\": \";1000002\", \"Discounts\": [{\"Discount\": \"33\", \"Qty\": 1, \"Name\": \"Free muffin\"}]}",
                "{\"TransactionType\": 59, \"NoCard\": \";1000002\"}");
            var list = replies[0]["DiscountsList"]["Discounts"].Single();
            // The value 3.5 becomes 350 cents, and 2003 is the only item in the discount.
            Assert.Equal("33/Free muffin/2/2/350/2003", list["Discount"] + "/" + list["Description"] + "/" + list["Qty"] + "/" + list["Type"] + "/" + list["Value"] + "/" + list["Items"].Single());
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal("SUCCÈS", (string)replies[1]["Message"]);
            var applied = replies[1]["DiscountsList"]["Discounts"].Single();
            Assert.Equal(33, (int)applied["Id"]);
            string authorization = (string)applied["NoTransaction"];
            Assert.Equal(1, (int)replies[2]["DiscountsList"]["Discounts"].Single()["Qty"]);

            // Releasing by the authorization number in a new session puts the quantity back to 2.
            var release = Session(Loy(0), "{\"TransactionType\": 86, \"LOY_Discounts\": [\"" + authorization + "\"]}", "{\"TransactionType\": 59, \"NoCard\": \";1000002\"}");
            Assert.Equal(1, (int)release[0]["Result"]);
            Assert.Equal(authorization, (string)release[0]["NoTransaction"]);
            Assert.Equal(2, (int)release[1]["DiscountsList"]["Discounts"].Single()["Qty"]);
        }

        [Fact]
        public void RedeemItem_ThenItsCancel_TakeAndGiveBackThePrepurchasedItem()
        {
            // The session reads the balance, redeems the only Tea, then reads the balance again;
            // with nothing left, RewardsList is an empty string.
            var replies = Session(Loy(), Balance("1000003"), "{\"TransactionType\": 62, \"NoCard\": \";1000003\", \"Reward\": \"62\", \"Item\": \"Tea\"}", Balance("1000003"));
            Assert.Equal(1, (int)replies[1]["Result"]);
            string authorization = (string)replies[1]["NoTransaction"];
            string line = "Tea(" + authorization + "): 1";
            Assert.Equal(new[] { "REDEEM PRE-PURCHASED ITEM", line, "CUSTOMER COPY" }, Receipt(replies[1]).Skip(1));
            Assert.Equal("", (string)replies[2]["RewardsList"]);

            // The cancel is by authorization only. Its receipt repeats the same item line, and the
            // reward is back with a count of 1.
            var cancel = Session(Loy(), "{\"TransactionType\": 82, \"NoTransaction\": \"" + authorization + "\"}", Balance("1000003"));
            Assert.Equal(1, (int)cancel[0]["Result"]);
            Assert.Equal(new[] { "CANCEL PRE-PURCHASED ITEM", line, "CUSTOMER COPY" }, Receipt(cancel[0]).Skip(1));
            Assert.Equal(1, (int)cancel[1]["RewardsList"]["RewardCount"]);
        }

        [Fact]
        public void Redeem_ThenComplete_PrintsTheHeldAmountUnderTheInvoice()
        {
            // Card 1000007 holds 20.00; redeeming 15.50 leaves 4.50 once the redemption is
            // completed.
            var replies = Session(Loy(), Balance("1000007"),
                "{\"TransactionType\": 55, \"NoCard\": \";1000007\", \"Amount\": 1550, \"NoCheck\": 88}");
            Assert.Equal(2000, (int)replies[0]["LoyPtsAvailableDollars"]);
            var redeem = replies[1];
            Assert.Equal(1, (int)redeem["Result"]);
            Assert.Equal(1550, (int)redeem["Total"]);
            string authorization = (string)redeem["NoTransaction"];
            // The amount prints as $15.5, with no trailing zero.
            string line = "AMOUNT(" + authorization + "): $15.5";
            Assert.Equal(new[] { "INVOICE #: 88", "REDEEM CASHLESS", line, "CUSTOMER COPY" }, Receipt(redeem).Skip(1));

            // LOY_Payments holds a JSON object as a string, with the authorization number unquoted
            // and the amount in dollars.
            var complete = Session(Loy(), "{\"TransactionType\": 104, \"NoCheck\": 88, \"LOY_Payments\": [\"{\\\"authorization_number\\\": " + authorization + ", \\\"amount\\\": 15.5}\"]}", Balance("1000007"));
            Assert.Equal(1, (int)complete[0]["Result"]);
            Assert.Equal(authorization, (string)complete[0]["NoTransaction"]);
            Assert.Equal(new[] { "INVOICE #: 88", "REDEEM CASHLESS", line, "CUSTOMER COPY" }, Receipt(complete[0]).Skip(1));
            Assert.True(cng.Printed("authorization " + authorization + " completed in transaction 88"));
            Assert.Equal(450, (int)complete[1]["LoyPtsAvailableDollars"]);
        }

        /// <summary>
        /// Each cancel type uses its own card so the three rows do not share balances.
        /// </summary>
        [Theory]
        [InlineData(58, "1000004")]
        [InlineData(83, "1000005")]
        [InlineData(94, "1000006")]
        public void Cancels_RefundTheRedeemedAmount(int type, string card)
        {
            // The balance is read first, so the final check compares against this card's own
            // starting value.
            var replies = Session(Loy(), Balance(card), "{\"TransactionType\": 55, \"NoCard\": \";" + card + "\", \"Amount\": 1200}");
            Assert.Equal(1200, (int)replies[1]["Total"]);
            string authorization = (string)replies[1]["NoTransaction"];
            var cancel = Session(Loy(), "{\"TransactionType\": " + type + ", \"NoCard\": \";" + card + "\", \"Amount\": 1200, \"NoTransaction\": \"" + authorization + "\"}", Balance(card));
            Assert.Equal(1, (int)cancel[0]["Result"]);
            Assert.Equal(1200, (int)cancel[0]["Total"]);
            Assert.Equal(authorization, (string)cancel[0]["NoTransaction"]);
            Assert.Contains("CANCEL CASHLESS", Receipt(cancel[0]));
            Assert.Equal((int)replies[0]["LoyPtsAvailableDollars"], (int)cancel[1]["LoyPtsAvailableDollars"]);
        }

        [Fact]
        public void Redeem_AfterTheBalanceOfAnotherCard_ChargesTheRedeemedCard()
        {
            // Reading card 1000001's balance in between must not move the redemption onto that
            // card. The check compares balances of 1000004 taken in this same session, so earlier
            // tests on that card do not matter.
            var replies = Session(Loy(), Balance("1000004"), Balance("1000001"),
                "{\"TransactionType\": 55, \"NoCard\": \";1000004\", \"Amount\": 300}", Balance("1000004"));
            Assert.Equal(300, (int)replies[2]["Total"]);
            Assert.Equal((int)replies[0]["LoyPtsAvailableDollars"] - 300, (int)replies[3]["LoyPtsAvailableDollars"]);
        }

        [Fact]
        public void Redeem_OverTheBalance_TakesWhatThereIs_ThenNoAmountIsAvailable()
        {
            // The card holds 8.29, so asking for 20.00 takes 8.29. The balance is then 0, and a
            // 5.00 redemption is refused with a two-line French message.
            var replies = Session(Loy(0), Balance("1000008"),
                "{\"TransactionType\": 55, \"NoCard\": \";1000008\", \"Amount\": 2000}",
                Balance("1000008"),
                "{\"TransactionType\": 55, \"NoCard\": \";1000008\", \"Amount\": 500}");
            Assert.Equal(829, (int)replies[0]["LoyPtsAvailableDollars"]);
            Assert.Equal(1, (int)replies[1]["Result"]);
            Assert.Equal(829, (int)replies[1]["Total"]);
            Assert.Contains("ECHANGE SANS ESPÈCES", Receipt(replies[1]));
            Assert.Equal(0, (int)replies[2]["LoyPtsAvailableDollars"]);
            Assert.Equal(0, (int)replies[3]["Result"]);
            Assert.Equal("TRANSACTION NON COMPLETÉE\r\nAUCUN MONTANT DISPONIBLE", (string)replies[3]["Message"]);
        }
    }
}
