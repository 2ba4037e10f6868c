using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// MiriRen with the loyalty stand-ins: LoyaltyServices on localhost:443 (Antavo, Freebees,
    /// Spendgo) and the VelCloud coupon service over http and https.
    /// </summary>
    public sealed class LoyaltyServicesFixture : IDisposable
    {
        public readonly MiriRenGateway Gateway;
        public readonly int CouponPort = TestSupport.FreePort(), CouponTlsPort = TestSupport.FreePort();
        /// <summary>
        /// Every process started here, kept so that Dispose can end each one.
        /// </summary>
        readonly List<Process> standIns = new List<Process>();

        public LoyaltyServicesFixture()
        {
            // A connection that succeeds means something already listens on 443, and the
            // InvalidOperationException escapes because the catch only takes SocketException. A
            // refused connection throws SocketException, which is swallowed so setup goes on.
            try { using (new TcpClient("127.0.0.1", 443)) throw new InvalidOperationException("port 443 is already taken"); }
            catch (SocketException) { }
            string pfx = Path.Combine(TestSupport.TlsFolder(), "localhost.pfx");
            Gateway = new MiriRenGateway();
            standIns.Add(TestSupport.StartMono(TestSupport.RepoPath("stubs", "LoyaltyServices", "bin", "Debug", "net48", "LoyaltyServices.exe"), "443 " + pfx + " test", Gateway.Folder));
            // One executable serves both coupon listeners, and only their arguments differ.
            string coupons = TestSupport.RepoPath("stubs", "VelCloudCoupons", "bin", "Debug", "net48", "VelCloudCoupons.exe");
            // Without certificate arguments this is the plain listener. The token and licence on
            // its command line equal CPN_Token and CPN_Licence in CouponConfig.
            standIns.Add(TestSupport.StartMono(coupons, CouponPort + " tok-abc 4321", Gateway.Folder));
            // The same arguments plus the certificate path and the extra argument give the TLS
            // listener on the second free port.
            standIns.Add(TestSupport.StartMono(coupons, CouponTlsPort + " tok-abc 4321 " + pfx + " test", Gateway.Folder));
            foreach (int port in new[] { 443, CouponPort, CouponTlsPort })
                WaitForPort(port);
        }

        /// <summary>
        /// Polls every 100 ms by opening a TCP connection and returns on the first success. The
        /// exception filter catches SocketException only while the 20-second deadline has not
        /// passed, so the first refusal after the deadline propagates to the caller.
        /// </summary>
        static void WaitForPort(int port)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) when (DateTime.Now < until) { System.Threading.Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            Gateway.Dispose();
            foreach (var p in standIns)
            {
                if (!p.HasExited) p.Kill();
                p.WaitForExit(5000);
            }
        }
    }

    /// <summary>
    /// The jobs of Antavo (2005), Freebees gift card (1006) and loyalty (2006), Spendgo (2004) and
    /// VelCloud coupons (3000), run through a lane as the POS runs them. Everything that uses port
    /// 443 is in this one class, so only one listener ever binds it.
    /// </summary>
    public class MiriRenLoyaltyTests : IClassFixture<LoyaltyServicesFixture>
    {
        readonly LoyaltyServicesFixture services;
        readonly MiriRenGateway gateway;

        public MiriRenLoyaltyTests(LoyaltyServicesFixture services)
        {
            this.services = services;
            gateway = services.Gateway;
        }

        /// <summary>
        /// Serializes the anonymous request objects into the JSON text sent on the lane.
        /// </summary>
        static string J(object o) => JsonConvert.SerializeObject(o);

        /// <summary>The replies to the requests, in order, after the lane's greeting.</summary>
        List<JObject> Run(int lane, params object[] requests)
        {
            // String requests pass through unchanged and anything else is serialized with J. The
            // count check below expects one output per request plus one greeting first.
            var output = gateway.Pos(lane, requests.Select(r => r as string ?? J(r)).ToArray());
            // A missing or extra reply fails here instead of shifting every later index.
            Assert.Equal(requests.Length + 1, output.Count);
            // Once the greeting is skipped, index i is the reply to requests[i], so r[0] always
            // answers the config request.
            return output.Skip(1).Select(MiriRenGateway.Reply).ToList();
        }

        /// <summary>The text of a tagged receipt: its chunks joined.</summary>
        static string Receipt(JObject reply, string field = "TaggedCustomerReceipt") =>
            string.Concat(((JObject)reply[field])["Chunks"].Select(c => (string)c));

        /// <summary>
        /// A Result of 1 is success. On failure the reply's own Message becomes the assertion text.
        /// </summary>
        static void Ok(JObject reply)
        {
            Assert.True((int)reply["Result"] == 1, (string)reply["Message"]);
        }

        // ---------------------------------------------------------------- Antavo (2005)

        object AntavoConfig(int language, string key = "antavo-key-7f3a") => new
        {
            TransactionType = 51, Acquirer = 2005, Language = language, LogPath = gateway.LogPath("antavo"), NoStation = 3,
            LanvaliaLicence = 1207, LOY_Host1 = "localhost", LOY_UserId = "store-042", LOY_UserPw = key, LOY_Timeout = 5000,
        };

        /// <summary>
        /// Builds a one-line order of two items for subTotal cents, with the unit price as half the
        /// subtotal using integer division (1001 gives 500). Payments holds a single tender-7 line
        /// only when loyaltyPaid is positive, and is empty otherwise.
        /// </summary>
        static object Order(int subTotal, int loyaltyPaid = 0) => new
        {
            Id = "ord", SubTotal = subTotal, Total = subTotal, CurrencyCode = "CAD", OrderingModeName = "Dine in",
            Items = new[] { new { ItemId = "11", PLU = "1011", Name = "Burger", Division = "FOOD", Quantity = 2, MealCount = 1, UnitPrice = subTotal / 2, TotalPrice = subTotal } },
            Payments = loyaltyPaid > 0 ? new[] { new { Tender = 7, Amount = loyaltyPaid } } : new object[0],
        };

        /// <summary>
        /// Language 1 gives English replies. Both 800 fields hold the same value, shown as $8.00 on
        /// the receipt, so each point is worth one cent. The card is sent with a leading m, yet the
        /// receipt shows it without the m, masking every digit but the first four and the last
        /// four.
        /// </summary>
        [Fact]
        public void Antavo_StateAndBalance_GiveThePointsAndTheirValue()
        {
            var r = Run(1, AntavoConfig(1), new { TransactionType = 50 }, new { TransactionType = 56, NoCard = "mAB-2222-3333-4444-5555" });
            Assert.Equal("SUCCESS", (string)r[0]["Message"]);
            Ok(r[1]);
            Ok(r[2]);
            Assert.Equal(800, (int)r[2]["LoyPtsAvailable"]);
            Assert.Equal(800, (int)r[2]["LoyPtsAvailableDollars"]);
            Assert.Equal(1, (int)r[2]["LoyRedeemable"]);
            string receipt = Receipt(r[2]);
            Assert.Contains("CARD INFO", receipt);
            Assert.Contains("[ST]ACCOUNT: [/ST]AB-22**-****-****-5555", receipt);
            Assert.Contains("[ST]AVAIL. POINTS: [/ST]800[CR][ST]AVAIL. VALUE: [/ST]$8.00", receipt);
        }

        [Fact]
        public void Antavo_ReserveThenCommit_BurnsTheHoldAndEarnsOnThePaidAmount()
        {
            const string card = "AB-1234-5678-9012-3456";
            var r = Run(1, AntavoConfig(0),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 60, NoCard = card, Amount = 500, NoCheck = 4201 },
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 55, NoCard = card, NoCheck = 4201, LOY_OrderDetails = Order(2000, 500) },
                new { TransactionType = 56, NoCard = card });
            // This balance is read before the hold, so every later number is relative to it.
            int before = (int)r[1]["LoyPtsAvailable"];
            Ok(r[2]);
            Assert.Equal(500, (int)r[2]["Amount"]);
            Assert.Equal("1207-4201", (string)r[2]["NoTransaction"]);
            // The reservation lowers the available points by the full 500 at once, before any
            // commit.
            Assert.Equal(before - 500, (int)r[3]["LoyPtsAvailable"]);
            Ok(r[4]);
            Assert.Equal("1207-4201", (string)r[4]["NoTransaction"]);
            // 20.00 less the 5.00 paid in points: 150 points, 15 more for the gold tier, 500 burned.
            int after = before + 165 - 500;
            // Worked example: with before at 1200, after is 1200 + 165 − 500 = 865. The commit
            // only adds the 165 earned, because the 500 hold already left the balance.
            string receipt = Receipt(r[4]);
            Assert.Contains("ACCUMULATION", receipt);
            Assert.Contains("[ST]TRANS: [/ST]1207-4201", receipt);
            Assert.Contains("[ST]POINTS GAGNÉS: [/ST]150[CR][ST]POINTS BONUS: [/ST]15[CR][ST]TOT. POINTS GAGNÉS: [/ST]165[CR][ST]POINTS UTILISÉS: [/ST]500", receipt);
            // Language 0 prints French labels. The value is after in cents, formatted with the
            // invariant culture, so 865 becomes $8.65.
            Assert.Contains("[ST]POINTS DISPO.: [/ST]" + after + "[CR][ST]VALEUR DISPO.: [/ST]$" + (after / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), receipt);
            // The later balance agrees with the receipt, so the commit did not burn the 500 a
            // second time.
            Assert.Equal(after, (int)r[5]["LoyPtsAvailable"]);
        }
        /// <summary>
        /// Sends the same release twice. The first release restores the hold and the second must
        /// fail.
        /// </summary>
        [Fact]
        public void Antavo_Release_DropsTheHoldOnce()
        {
            const string card = "AB-2222-3333-4444-5555";
            var r = Run(1, AntavoConfig(1),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 60, NoCard = card, Amount = 300, NoCheck = 4301 },
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 94, NoCard = card, NoCheck = 4301 },
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 94, NoCard = card, NoCheck = 4301 });
            int before = (int)r[1]["LoyPtsAvailable"];
            Ok(r[2]);
            Assert.Equal(before - 300, (int)r[3]["LoyPtsAvailable"]);
            Ok(r[4]);
            // After the release the balance is back to exactly the value read before the hold.
            Assert.Equal(before, (int)r[5]["LoyPtsAvailable"]);
            Assert.Equal(0, (int)r[6]["Result"]);
            Assert.Equal("HTTP 471 (Points already released) from AntavoSoldezo. Points already released", (string)r[6]["Message"]);
        }

        /// <summary>
        /// Records a purchase and then voids it twice on the same check number, 4401.
        /// </summary>
        [Fact]
        public void Antavo_Void_ReversesThePurchaseOnce()
        {
            const string card = "AB-2222-3333-4444-5555";
            var r = Run(1, AntavoConfig(1),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 55, NoCard = card, NoCheck = 4401, LOY_OrderDetails = Order(1000) },
                new { TransactionType = 58, NoCard = card, NoCheck = 4401 },
                new { TransactionType = 58, NoCard = card, NoCheck = 4401 });
            int before = (int)r[1]["LoyPtsAvailable"];
            // A silver card earns 100 points on 10.00 and no bonus.
            Assert.Contains("[ST]POINTS EARNED: [/ST]100[CR][ST]AVAIL. POINTS: [/ST]" + (before + 100), Receipt(r[2]));
            Ok(r[3]);
            string receipt = Receipt(r[3]);
            Assert.Contains("CANCEL", receipt);
            Assert.Contains("[ST]TRANS: [/ST]1207-4401", receipt);
            // After the void the balance is back to before. The dollar value is built as before /
            // 100 followed by ".00".
            Assert.Contains("[ST]AVAIL. POINTS: [/ST]" + before + "[CR][ST]AVAIL. VALUE: [/ST]$" + before / 100 + ".00", receipt);
            // The second void of check 4401 is refused with Result 0.
            Assert.Equal(0, (int)r[4]["Result"]);
            Assert.Equal("HTTP 260 from AntavoSoldezo. Transaction already refunded", (string)r[4]["Message"]);
        }

        /// <summary>
        /// r[4] answers the second config, which sets the wrong key, and it is not checked. r[5] is
        /// the first job sent under that key.
        /// </summary>
        [Fact]
        public void Antavo_Mistakes_UnknownOrInactiveCardShortPointsAndWrongKeyAreRefused()
        {
            var r = Run(1, AntavoConfig(1),
                new { TransactionType = 56, NoCard = "AB-0000-0000-0000-0000" },
                new { TransactionType = 56, NoCard = "AB-9999-0000-1111-2222" },
                new { TransactionType = 60, NoCard = "AB-2222-3333-4444-5555", Amount = 90000, NoCheck = 4501 },
                AntavoConfig(1, "wrong-key"),
                new { TransactionType = 50 });
            Assert.Equal("HTTP 490 (Card not found) from AntavoSoldezo. Card not found", (string)r[1]["Message"]);
            Assert.Equal("HTTP 491 (Card inactive) from AntavoSoldezo. Card inactive", (string)r[2]["Message"]);
            // 90000 points exceeds the card's balance, so the hold is refused.
            Assert.Equal("HTTP 480 (Not enough points) from AntavoSoldezo. Not enough points", (string)r[3]["Message"]);
            Assert.Equal("HTTP 401 (Invalid API key) from AntavoSoldezo. Invalid API key", (string)r[5]["Message"]);
            Assert.All(new[] { r[1], r[2], r[3], r[5] }, x => Assert.Equal(0, (int)x["Result"]));
        }

        // ---------------------------------------------------------------- Freebees gift card (1006)

        object GiftConfig(int language, string key = "fb-secret-55") => new
        {
            TransactionType = 32, Acquirer = 1006, Language = language, LogPath = gateway.LogPath("freebees-gc"), NoStation = 3,
            GC_Host1 = "localhost", GC_Branch = "partner-9", GC_UserId = "loc-31", GC_UserPw = key, GC_Timeout = 5000,
        };

        /// <summary>
        /// Language 0 makes both the config and state replies French. Total carries the balance in
        /// cents, so 2500 prints as $25.00.
        /// </summary>
        [Fact]
        public void FreebeesGift_StateAndBalance_GiveTheBalanceInFrench()
        {
            var r = Run(2, GiftConfig(0), new { TransactionType = 49 }, new { TransactionType = 34, NoCard = "6001000000000002" });
            Assert.Equal("SUCCÈS", (string)r[0]["Message"]);
            Ok(r[1]);
            Assert.Equal("SUCCÈS", (string)r[1]["Message"]);
            Ok(r[2]);
            Assert.Equal(2500, (int)r[2]["Total"]);
            // 52 is the exact length of the expected text, so this checks that the receipt begins
            // with it, showing only the last four digits of the card.
            Assert.Equal("[ST]Carte cadeau Freebees: [/ST]************0002[CR]", Receipt(r[2]).Substring(0, 52));
            Assert.Contains("[ST][/ST]Approuvée[CR][CR][ST]Solde: [/ST]$25.00[CR][ST][/ST]Carte active", Receipt(r[2]));
        }

        /// <summary>
        /// Reads the balance, debits 12.50 on check 77, then reads the balance again.
        /// </summary>
        [Fact]
        public void FreebeesGift_Redemption_DebitsTheCard()
        {
            const string card = "6001000000000001";
            var r = Run(2, GiftConfig(0),
                new { TransactionType = 34, NoCard = card },
                new { TransactionType = 40, NoCard = card, Amount = 1250, NoCheck = 77, NameEmployee = "Bob" },
                new { TransactionType = 34, NoCard = card });
            int before = (int)r[1]["Total"];
            Ok(r[2]);
            Assert.Equal(1250, (int)r[2]["Amount"]);
            string auth = (string)r[2]["NoTransaction"];
            // The authorization returned in NoTransaction is exactly six digits, and the receipt
            // must repeat it.
            Assert.Matches(@"^\d{6}$", auth);
            string receipt = Receipt(r[2]);
            Assert.Contains("[ST]Facture #[/ST]77[CR][ST]Achat[/ST]$12.50", receipt);
            Assert.Contains("[ST]Autorisation: [/ST]" + auth + "[CR][ST][/ST]Approuvée", receipt);
            // Example: with before at 5000, the balance printed is 3750, shown as $37.50.
            Assert.Contains("[ST]Solde: [/ST]$" + ((before - 1250) / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), receipt);
            Assert.Equal(before - 1250, (int)r[3]["Total"]);
        }

        /// <summary>
        /// Converts cents to dollar text with the invariant culture and two decimals, so 1875 gives
        /// "$18.75".
        /// </summary>
        static string Dollars(int cents) => "$" + (cents / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The redemption runs in one session and the cancels run in a second session that sends
        /// the config again.
        /// </summary>
        [Fact]
        public void FreebeesGift_RedemptionCancel_UndoesTheDebitOnce()
        {
            const string card = "6001000000000001";
            var r = Run(2, GiftConfig(1),
                new { TransactionType = 34, NoCard = card },
                new { TransactionType = 40, NoCard = card, Amount = 700, NoCheck = 79 });
            string auth = (string)r[2]["NoTransaction"];
            // The cancel points back to the debit by its authorization, check 79 and station 3,
            // which matches NoStation in the config. It carries its own new check number, 80. The
            // same object is sent twice, so the second send is a duplicate.
            var cancel = new { TransactionType = 35, NoCard = card, Amount = 700, NoCheck = 80, NoTransaction = auth, NoCheckToReverse = 79, NoStationToReverse = 3, OriginalTransactionType = 40 };
            var c = Run(2, GiftConfig(1), cancel, new { TransactionType = 34, NoCard = card }, cancel);
            Ok(c[1]);
            // The cancel receives its own authorization, different from the debit's.
            Assert.NotEqual(auth, (string)c[1]["NoTransaction"]);
            Assert.Contains("Void purchase", Receipt(c[1]));
            Assert.Contains("[ST]Authorization: [/ST]" + c[1]["NoTransaction"] + "[CR][ST][/ST]Approved", Receipt(c[1]));
            // The balance after the cancel equals the one read before the 7.00 debit.
            Assert.Equal((int)r[1]["Total"], (int)c[2]["Total"]);
            // The duplicate cancel fails with an English message because this config uses language
            // 1.
            Assert.Equal(0, (int)c[3]["Result"]);
            Assert.Equal("[E3003] Transaction already cancelled", (string)c[3]["Message"]);
        }

        /// <summary>
        /// Sends a refund of 5.00 (type 48) and then a reload of 10.00 (type 39) on the same card.
        /// </summary>
        [Fact]
        public void FreebeesGift_RefundAndReload_CreditTheCard()
        {
            const string card = "6001000000000001";
            var r = Run(2, GiftConfig(1),
                new { TransactionType = 34, NoCard = card },
                new { TransactionType = 48, NoCard = card, Amount = 500, NoCheck = 81 },
                new { TransactionType = 39, NoCard = card, Amount = 1000, NoCheck = 82 },
                new { TransactionType = 34, NoCard = card });
            int before = (int)r[1]["Total"];
            Ok(r[2]);
            // The refund credits the card, so its receipt shows before + 500.
            Assert.Contains("[ST]Balance: [/ST]" + Dollars(before + 500), Receipt(r[2]));
            Ok(r[3]);
            // Here Total is the reloaded amount, not the balance, which the receipt gives as
            // before + 1500.
            Assert.Equal(1000, (int)r[3]["Total"]);
            Assert.Contains("[ST]Add funds[/ST]$10.00", Receipt(r[3]));
            Assert.Contains("[ST]Balance: [/ST]" + Dollars(before + 1500), Receipt(r[3]));
            Assert.Equal(before + 1500, (int)r[4]["Total"]);
        }

        /// <summary>
        /// Pays out whatever the card holds. Total 1875 is the amount taken off, and a balance of
        /// zero follows.
        /// </summary>
        [Fact]
        public void FreebeesGift_CashOut_EmptiesTheCard()
        {
            const string card = "6001000000000004";
            var r = Run(2, GiftConfig(0), new { TransactionType = 43, NoCard = card, NoCheck = 83 }, new { TransactionType = 34, NoCard = card });
            Ok(r[1]);
            Assert.Equal(1875, (int)r[1]["Total"]);
            Assert.Contains("Retirer fonds", Receipt(r[1]));
            Assert.Contains("[ST]Solde: [/ST]$0.00", Receipt(r[1]));
            Assert.Equal(0, (int)r[2]["Total"]);
        }

        /// <summary>
        /// Activates a card and checks its status, then voids the activation in a second session
        /// and checks again.
        /// </summary>
        [Fact]
        public void FreebeesGift_ActivationAndItsCancel_SwitchTheCardOnAndOff()
        {
            const string card = "6001000000000003";
            var r = Run(2, GiftConfig(1),
                new { TransactionType = 47, NoCard = card, NoCheck = 84 },
                new { TransactionType = 34, NoCard = card });
            Ok(r[1]);
            Assert.Contains("Activation", Receipt(r[1]));
            Assert.Contains("Active card", Receipt(r[2]));
            // The void refers to the activation by its NoTransaction, check 84 and station 3.
            var c = Run(2, GiftConfig(1),
                new { TransactionType = 67, NoCard = card, NoCheck = 85, NoTransaction = (string)r[1]["NoTransaction"], NoCheckToReverse = 84, NoStationToReverse = 3, OriginalTransactionType = 47 },
                new { TransactionType = 34, NoCard = card });
            Ok(c[1]);
            Assert.Contains("Void activation", Receipt(c[1]));
            Assert.Contains("Inactive card", Receipt(c[2]));
        }

        /// <summary>
        /// The first two errors come back in French under language 0. The config that sets the
        /// wrong key also switches to language 1, so the credential error is English: the message
        /// language follows the most recent config.
        /// </summary>
        [Fact]
        public void FreebeesGift_Mistakes_UnknownCardShortBalanceAndWrongKeyAreRefusedInThePosLanguage()
        {
            var r = Run(2, GiftConfig(0),
                new { TransactionType = 34, NoCard = "6009999999999999" },
                new { TransactionType = 40, NoCard = "6001000000000002", Amount = 99999, NoCheck = 86 },
                GiftConfig(1, "wrong"),
                new { TransactionType = 49 });
            Assert.Equal("[E2001] Carte introuvable", (string)r[1]["Message"]);
            Assert.Equal("[E3001] Solde insuffisant", (string)r[2]["Message"]);
            Assert.Equal("[E1001] Invalid credentials", (string)r[4]["Message"]);
            Assert.All(new[] { r[1], r[2], r[4] }, x => Assert.Equal(0, (int)x["Result"]));
        }

        // ---------------------------------------------------------------- Freebees loyalty (2006)

        object PointsConfig(int language, string key = "fb-secret-55") => new
        {
            TransactionType = 51, Acquirer = 2006, Language = language, LogPath = gateway.LogPath("freebees-loy"), NoStation = 3,
            LanvaliaLicence = 12, LOY_Host1 = "localhost", LOY_Branch = "partner-9", LOY_UserId = "loc-31", LOY_UserPw = key, LOY_Timeout = 5000,
        };

        /// <summary>
        /// The balance reply splits the points into two balances and a total. LoyRedeemable is 0
        /// for this card, and the same card is refused points use in the mistakes test further
        /// down.
        /// </summary>
        [Fact]
        public void FreebeesLoyalty_StateAndBalance_GiveTheThreeBalances()
        {
            var r = Run(3, PointsConfig(1), new { TransactionType = 50 }, new { TransactionType = 52, NoCard = "7001000000000003" });
            Ok(r[1]);
            Assert.Equal("SUCCESS", (string)r[1]["Message"]);
            Ok(r[2]);
            Assert.Equal(900, (int)r[2]["LoyPtsAvailable"]);
            Assert.Equal(0, (int)r[2]["LoyRedeemable"]);
            Assert.Contains("[ST]Exclusive balance: [/ST]0[CR][ST]Freebees balance: [/ST]900[CR][LARGE][ST]Total: [/ST]900[/LARGE]", Receipt(r[2]));
        }

        [Fact]
        public void FreebeesLoyalty_Redemption_SpendsPointsAndEarnsOnTheMoneyPaid()
        {
            const string card = "7001000000000001";
            var r = Run(3, PointsConfig(1),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 60, NoCard = card, Amount = 1000, NoCheck = 90, LOY_OrderDetails = Order(5000) },
                new { TransactionType = 56, NoCard = card });
            int before = (int)r[1]["LoyPtsAvailable"];
            Ok(r[2]);
            // 10.00 of a 50.00 bill paid in points; the 40.00 paid in money earns 5 %: 200 points.
            Assert.Equal(1000, (int)r[2]["Total"]);
            // Worked numbers: 1000 points cover 10.00 of the 50.00 order. The 40.00 paid in money
            // earns 5 % of 4000 cents, which is 200 points, so the net change is 200 − 1000 =
            // −800.
            Assert.Equal(200 - 1000, (int)r[2]["LoyPtsEarned"]);
            string auth = (string)r[2]["NoTransaction"];
            string receipt = Receipt(r[2]);
            Assert.Contains("[ST]Check #[/ST]90[CR][CR][ST]Authorization: [/ST]" + auth + "[CR][ST][/ST]Approved", receipt);
            Assert.Contains("[ST]Freebees added: [/ST]200[CR][ST]Freebees spent: [/ST]-1000", receipt);
            // The receipt total and the next balance both equal before − 800.
            Assert.Contains("[LARGE][ST]Total: [/ST]" + (before - 800) + "[/LARGE]", receipt);
            Assert.Equal(before - 800, (int)r[3]["LoyPtsAvailable"]);
        }

        [Fact]
        public void FreebeesLoyalty_AccumulationAndItsVoid_EarnThenTakeBackThePoints()
        {
            const string card = "7001000000000002";
            var r = Run(3, PointsConfig(1),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 55, NoCard = card, NoCheck = 91, LOY_OrderDetails = Order(3000) });
            int before = (int)r[1]["LoyPtsAvailable"];
            Ok(r[2]);
            // 5 % of 3000 cents gives 150 points. Total is 0 because no points were spent.
            Assert.Equal(150, (int)r[2]["LoyPtsEarned"]);
            Assert.Equal(0, (int)r[2]["Total"]);
            Assert.Contains("[ST]Freebees added: [/ST]150[CR][ST]Freebees spent: [/ST]0[CR][ST]Freebees balance: [/ST]" + (before + 150), Receipt(r[2]));
            // The void runs in a new session and refers to the accumulation by its authorization,
            // check 91 and station 3.
            var v = Run(3, PointsConfig(1),
                new { TransactionType = 58, NoCard = card, NoCheck = 92, NoTransaction = (string)r[2]["NoTransaction"], NoCheckToReverse = 91, NoStationToReverse = 3, OriginalTransactionType = 55 },
                new { TransactionType = 56, NoCard = card });
            Ok(v[1]);
            Assert.Contains("Void purchase", Receipt(v[1]));
            Assert.Contains("[ST]Authorization: [/ST]" + v[1]["NoTransaction"], Receipt(v[1]));
            // After the void the earned 150 points are gone and the balance equals before again.
            Assert.Equal(before, (int)v[2]["LoyPtsAvailable"]);
        }

        /// <summary>
        /// Worked numbers: the redemption spends 100 points on a 20.00 order, and the 19.00 paid in
        /// money earns 95 points, leaving before − 5. The linked refund then returns the 100 points
        /// and takes back the 95, which restores before.
        /// </summary>
        [Fact]
        public void FreebeesLoyalty_LinkedAndManualRefunds_GiveThePointsBack()
        {
            const string card = "7001000000000002";
            var r = Run(3, PointsConfig(1),
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 60, NoCard = card, Amount = 100, NoCheck = 93, LOY_OrderDetails = Order(2000) });
            int before = (int)r[1]["LoyPtsAvailable"];
            Ok(r[2]);
            var f = Run(3, PointsConfig(1),
                new { TransactionType = 83, NoCard = card, Amount = 100, NoCheck = 94, NoTransaction = (string)r[2]["NoTransaction"], NoCheckToReverse = 93, NoStationToReverse = 3 },
                new { TransactionType = 56, NoCard = card },
                new { TransactionType = 83, NoCard = card, Amount = 300, NoCheck = 95 },
                new { TransactionType = 56, NoCard = card });
            Ok(f[1]);
            // The linked refund gives back the 100 points paid and takes back the 95 earned on 19.00.
            Assert.Equal(100, (int)f[1]["Total"]);
            Assert.Equal(100 - 95, (int)f[1]["LoyPtsEarned"]);
            Assert.Contains("[ST]Refund[/ST]$1.00", Receipt(f[1]));
            Assert.Equal(before, (int)f[2]["LoyPtsAvailable"]);
            // The manual refund has no NoTransaction to link to. It credits its whole Amount as
            // points, so 300 becomes +300.
            Ok(f[3]);
            Assert.Equal(300, (int)f[3]["Total"]);
            Assert.Equal(300, (int)f[3]["LoyPtsEarned"]);
            Assert.Equal(before + 300, (int)f[4]["LoyPtsAvailable"]);
        }

        /// <summary>
        /// Every message stays French, including the credential error, because both configs use
        /// language 0.
        /// </summary>
        [Fact]
        public void FreebeesLoyalty_Mistakes_UnknownCardBarredOrShortPointsAndWrongKeyAreRefusedInThePosLanguage()
        {
            var r = Run(3, PointsConfig(0),
                new { TransactionType = 56, NoCard = "7009999999999999" },
                new { TransactionType = 60, NoCard = "7001000000000003", Amount = 100, NoCheck = 96 },
                new { TransactionType = 60, NoCard = "7001000000000002", Amount = 99999, NoCheck = 97 },
                PointsConfig(0, "wrong"),
                new { TransactionType = 50 });
            Assert.Equal("[E2001] Carte introuvable", (string)r[1]["Message"]);
            Assert.Equal("[E3004] Utilisation des points non autorisée", (string)r[2]["Message"]);
            Assert.Equal("[E3005] Points insuffisants", (string)r[3]["Message"]);
            Assert.Equal("[E1001] Identifiants invalides", (string)r[5]["Message"]);
            Assert.All(new[] { r[1], r[2], r[3], r[5] }, x => Assert.Equal(0, (int)x["Result"]));
        }

        // ---------------------------------------------------------------- Spendgo (2004)

        object SpendgoConfig(int language, string secret = "c3GgwmHlgk8ovUNwEHPsC6VhuJ5pc0GbwFFhaND=") => new
        {
            TransactionType = 51, Acquirer = 2004, Language = language, LogPath = gateway.LogPath("spendgo"), NoStation = 3,
            LOY_Host1 = "localhost", LOY_UserId = "store-12", LOY_Branch = "brand-1", LOY_Timeout = 5000,
            // The POS sends the account key as LOY_ClientSecret and the HMAC secret as LOY_UserPw.
            LOY_ClientSecret = "sg-account-314", LOY_UserPw = secret,
            LOY_PtsAvailable = 1, LOY_RewardAvailable = 1, LOY_RegistrationStatus = 1, LOY_PrintAccumulationReceipt = 1,
        };

        /// <summary>
        /// Builds a one-item order for subTotal cents and passes the status straight through. When
        /// a reward id is given it adds one loyalty line worth −250 cents; otherwise the loyalty
        /// list is empty.
        /// </summary>
        static object SpendgoOrder(string id, int status, int subTotal, string transaction = null, string reward = null) => new
        {
            Id = id, Status = status, SubTotal = subTotal, Total = subTotal, LoyaltyTransactionId = transaction,
            OrderedAt = "2026-12-14T10:00:00Z", DueAt = "2026-12-14T10:00:00Z",
            Items = new[] { new { ItemId = "11", Name = "Burger", Division = "FOOD", Quantity = 1, UnitPrice = subTotal, TotalPrice = subTotal } },
            LoyaltyItems = reward == null ? new object[0] : new[] { new { Type = 2, LoyaltyId = reward, PLU = "900", LoyaltyValue = -250, TotalPrice = -250 } },
        };

        /// <summary>
        /// The reward's Value, "250", equals the −250 line that SpendgoOrder adds for a reward.
        /// </summary>
        [Fact]
        public void Spendgo_Balance_GivesThePointsAndTheStoreRewards()
        {
            var r = Run(4, SpendgoConfig(1), new { TransactionType = 50 }, new { TransactionType = 56, NoCard = "5145550001" });
            Ok(r[1]);
            Ok(r[2]);
            int points = (int)r[2]["LoyPtsAvailable"];
            Assert.Equal("points", (string)r[2]["LoyPtsLabel"]);
            var discounts = (JObject)r[2]["DiscountsList"];
            Assert.Equal("rw-coffee", (string)discounts["Discounts"][0]["Discount"]);
            Assert.Equal("250", (string)discounts["Discounts"][0]["Value"]);
            string receipt = Receipt(r[2]);
            Assert.Contains("ACCOUNT INFO", receipt);
            Assert.Contains("[ST]ACCOUNT: [/ST]******0001", receipt);
            Assert.Contains("[ST]POINTS: [/ST]" + points + "[CR]", receipt);
            // QTY is the points divided by the 50-point cost using integer division, so 130 points
            // gives 2.
            Assert.Contains("[CENTER][ST]Free coffee[/ST][/CENTER][CR][ST]QTY: [/ST]" + points / 50 + "[CR][ST]COST: [/ST]50 points", receipt);
        }

        /// <summary>
        /// Reads the balance, then sends a type-82 order of 32.50 that uses the coffee reward.
        /// </summary>
        [Fact]
        public void Spendgo_CommitWithAReward_AccruesConsumesTheRewardAndPrintsTheBalance()
        {
            var r = Run(4, SpendgoConfig(1),
                new { TransactionType = 56, NoCard = "5145550001" },
                new { TransactionType = 82, NoCard = "5145550001", NoCheck = 61, LOY_OrderDetails = SpendgoOrder("ord-61", 7, 3250, reward: "rw-coffee") });
            // r[0 + 1] is the same as r[1], the balance before the order.
            int before = (int)r[0 + 1]["LoyPtsAvailable"];
            Ok(r[2]);
            // 32.50 less the 2.50 reward earns 30 points; the reward costs 50.
            int after = before + 30 - 50;
            Assert.Matches("^T\\d+$", (string)r[2]["NoTransaction"]);
            // Example: with before at 200, the commit earns 30 points and the reward costs 50, so
            // the message and the balance both read 180.
            Assert.Equal("30 points earned, balance " + after, (string)r[2]["CustomMessage"][0]);
            Assert.Equal(after, (int)r[2]["LoyPtsAvailable"]);
            Assert.Contains("[ST]POINTS: [/ST]" + after + "[CR]", Receipt(r[2]));
        }

        /// <summary>
        /// Two orders on the same card differ only in id and total. The 3.00 order gets one
        /// discount and the 2.00 order gets none.
        /// </summary>
        [Fact]
        public void Spendgo_DiscountPromosForAnOrder_GiveTheRewardsItCanTake()
        {
            var r = Run(4, SpendgoConfig(1),
                new { TransactionType = 59, NoCard = "5145550001", LOY_OrderDetails = SpendgoOrder("ord-67", 5, 300) },
                new { TransactionType = 59, NoCard = "5145550001", LOY_OrderDetails = SpendgoOrder("ord-68", 5, 200) });
            Ok(r[1]);
            var discounts = (JObject)r[1]["DiscountsList"];
            Assert.Equal(1, (int)discounts["DiscountCount"]);
            Assert.Equal("Free coffee", (string)discounts["Discounts"][0]["Description"]);
            Ok(r[2]);
            Assert.Equal(0, (int)r[2]["DiscountsList"]["DiscountCount"]);
        }

        /// <summary>
        /// SearchType 2 searches by phone and 3 by email. The phone registered by type 65 is then
        /// found by searching that phone.
        /// </summary>
        [Fact]
        public void Spendgo_FindAndRegister_ByPhoneAndEmail()
        {
            var r = Run(4, SpendgoConfig(1),
                new { TransactionType = 41, SearchType = 2, SearchString = "5145550001" },
                new { TransactionType = 41, SearchType = 3, SearchString = "cy@example.com" },
                new { TransactionType = 65, Phone = "5145550777" },
                new { TransactionType = 41, SearchType = 2, SearchString = "5145550777" });
            Ok(r[1]);
            Assert.Equal("5145550001", (string)r[1]["NoCard"]);
            Assert.Equal(3, (int)r[1]["ProfilesList"]["Profiles"][0]["Status"]);     // activated
            Ok(r[2]);
            Assert.Equal(5, (int)r[2]["ProfilesList"]["Profiles"][0]["Status"]);     // starter, not linked: external
            Ok(r[3]);
            Assert.Equal("5145550777", (string)r[3]["NoCard"]);
            Ok(r[4]);
            // After registration, a search by the new phone returns exactly one profile.
            Assert.Equal(1, (int)r[4]["ProfilesList"]["NbProfiles"]);
            Assert.Equal(2, (int)r[4]["ProfilesList"]["Profiles"][0]["Status"]);     // the new member: starter
        }

        [Fact]
        public void Spendgo_OrderRefundAndVoid_AccrueThenTakeBackThePoints()
        {
            const string phone = "5145550003";
            var r = Run(4, SpendgoConfig(1), new { TransactionType = 55, NoCard = phone, NoCheck = 62, LOY_OrderDetails = SpendgoOrder("ord-62", 7, 4000) });
            Ok(r[1]);
            string txn = (string)r[1]["NoTransaction"];
            var m = System.Text.RegularExpressions.Regex.Match((string)r[1]["CustomMessage"][0], @"^40 points earned, balance (\d+)$");
            Assert.True(m.Success, (string)r[1]["CustomMessage"][0]);
            // This card's balance is not read beforehand, so it is parsed out of the earn message.
            int balance = int.Parse(m.Groups[1].Value);
            // Worked example with a parsed balance of 140: the partial refund of 10.00 removes 10
            // points (130), and the void of the whole 40.00 removes the remaining 30 (100).
            var f = Run(4, SpendgoConfig(1),
                new { TransactionType = 55, NoCard = phone, NoCheck = 63, NoTransaction = txn, LOY_OrderDetails = SpendgoOrder("ord-62", 9, 1000) },
                new { TransactionType = 58, NoCard = phone, NoCheck = 64, NoTransaction = txn, LOY_OrderDetails = SpendgoOrder("ord-62", 11, 4000) },
                new { TransactionType = 58, NoCard = phone, NoCheck = 65, NoTransaction = txn, LOY_OrderDetails = SpendgoOrder("ord-62", 11, 4000) });
            Ok(f[1]);
            Assert.Equal("10 points removed, balance " + (balance - 10), (string)f[1]["CustomMessage"][0]);
            Ok(f[2]);
            Assert.Equal("30 points removed, balance " + (balance - 40), (string)f[2]["CustomMessage"][0]);
            // The void returns a new transaction id, not the order's.
            Assert.NotEqual(txn, (string)f[2]["NoTransaction"]);
            // A second void of the same transaction is refused with Result 0.
            Assert.Equal(0, (int)f[3]["Result"]);
            Assert.Equal("[422] Transaction already voided", (string)f[3]["Message"]);
        }

        /// <summary>
        /// An empty card number and a card the service does not know are both recorded as guest
        /// orders.
        /// </summary>
        [Fact]
        public void Spendgo_GuestOrder_IsRecordedWithoutAMember_AsIsTheOrderOfAnUnknownCard()
        {
            var r = Run(4, SpendgoConfig(1), new { TransactionType = 55, NoCard = "", NoCheck = 66, LOY_OrderDetails = SpendgoOrder("ord-66", 7, 1500) },
                new { TransactionType = 55, NoCard = "5149999999", NoCheck = 69, LOY_OrderDetails = SpendgoOrder("ord-69", 7, 1200) });
            Ok(r[1]);
            Assert.Matches("^T\\d+$", (string)r[1]["NoTransaction"]);
            Assert.Equal("Guest order recorded", (string)r[1]["CustomMessage"][0]);
            Ok(r[2]);
            Assert.Equal("Guest order recorded", (string)r[2]["CustomMessage"][0]);
        }

        /// <summary>
        /// Searching for an unknown phone is not a failure: it returns Ok with zero profiles. A
        /// member awaiting email verification fails with a French message under language 0.
        /// </summary>
        [Fact]
        public void Spendgo_Mistakes_UnknownOrUnverifiedMemberAndWrongSignature()
        {
            var r = Run(4, SpendgoConfig(0),
                new { TransactionType = 41, SearchType = 2, SearchString = "5140000000" },
                new { TransactionType = 41, SearchType = 2, SearchString = "5145550002" },
                SpendgoConfig(0, Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("not-the-secret"))),
                new { TransactionType = 56, NoCard = "5145550001" });
            Ok(r[1]);
            Assert.Equal(0, (int)r[1]["ProfilesList"]["NbProfiles"]);
            Assert.Equal(0, (int)r[2]["Result"]);
            Assert.Equal("Membre en attente de vérification de courriel", (string)r[2]["Message"]);
            Assert.Equal(0, (int)r[4]["Result"]);
            // The signature error comes back in English even under language 0, and its status also
            // appears in Code.
            Assert.Equal("[401] Invalid key or signature", (string)r[4]["Message"]);
            Assert.Equal(401, (int)r[4]["Code"]);
        }

        // ---------------------------------------------------------------- VelCloud coupons (3000)

        object CouponConfig(int language, int secure = 0) => new
        {
            TransactionType = 72, Acquirer = 3000, Language = language, LogPath = gateway.LogPath("coupons"), NoStation = 3,
            CPN_Host = (secure == 1 ? "localhost:" + services.CouponTlsPort : "127.0.0.1:" + services.CouponPort),
            CPN_Token = "tok-abc", CPN_Licence = 4321, CPN_Secure = secure, CPN_Timeout = 5000,
        };

        /// <summary>
        /// Lists the coupons, applies one, lists them again, then sends types 20 and 4. The reply
        /// to type 20, r[4], is not checked.
        /// </summary>
        [Fact]
        public void Coupons_ListApplyAndDuplicate_GiveTheCouponAndMarkItApplied()
        {
            var r = Run(5, CouponConfig(1),
                new { TransactionType = 73, NoEmployee = 7, NameEmployee = "Bob" },
                new { TransactionType = 74, Coupon = "DUO2024", NoEmployee = 7, NameEmployee = "Bob" },
                new { TransactionType = 73 },
                new { TransactionType = 20, Acquirer = 3000, Language = 1 },
                new { TransactionType = 4 });
            Assert.Equal("SUCCESS", (string)r[0]["Message"]);
            Ok(r[1]);
            Assert.Contains("DUO2024", ((JArray)r[1]["ReportDetail"]).Select(c => (string)c["Code"]));
            Ok(r[2]);
            Assert.Equal(0, (int)r[2]["Code"]);
            Assert.Equal(2, (int)r[2]["CardType"]);
            // The apply reply gives two PLUs of 175 cents each, as strings.
            Assert.Equal(new[] { "2101", "2102", "175", "175" }, new[] { "Plu1", "Plu2", "Plu1Amount", "Plu2Amount" }.Select(f => (string)r[2][f]));
            // Once applied, the coupon no longer appears in the list.
            Assert.DoesNotContain("DUO2024", ((JArray)r[3]["ReportDetail"]).Select(c => (string)c["Code"]));
            Ok(r[5]);
            // The type-4 reply returns the applied coupon code as NoTransaction, with the same
            // CardType as the apply.
            Assert.Equal("DUO2024", (string)r[5]["NoTransaction"]);
            Assert.Equal(2, (int)r[5]["CardType"]);
        }

        /// <summary>
        /// Each unknown or expired code gets its own Code, 1 or 2, and the message language follows
        /// the config's language.
        /// </summary>
        [Theory]
        [InlineData("NOPE1", 1, 1, "THE COUPON IS NOT FOUND")]
        [InlineData("SUMMER19", 1, 2, "THE COUPON HAS EXPIRED")]
        [InlineData("NOPE1", 0, 1, "LE COUPON EST INEXISTANT")]
        [InlineData("SUMMER19", 0, 2, "LE COUPON EST EXPIRE")]
        public void Coupons_UnknownOrExpiredCode_IsRefusedInThePosLanguage(string code, int language, int expectedCode, string message)
        {
            var r = Run(5, CouponConfig(language), new { TransactionType = 74, Coupon = code });
            Assert.Equal(0, (int)r[1]["Result"]);
            Assert.Equal(expectedCode, (int)r[1]["Code"]);
            Assert.Equal(message, (string)r[1]["Message"]);
        }

        /// <summary>
        /// With secure set to 1 the host is localhost on the TLS port, and language 0 makes the
        /// success message French.
        /// </summary>
        [Fact]
        public void Coupons_OverHttps_ApplyTheCoupon()
        {
            var r = Run(5, CouponConfig(0, 1), new { TransactionType = 74, Coupon = "SAVE5" });
            Assert.Equal("SUCCÈS", (string)r[1]["Message"]);
            Assert.Equal(1, (int)r[1]["CardType"]);
            Assert.Equal("4001", (string)r[1]["Plu1"]);
            Assert.Equal("500", (string)r[1]["Plu1Amount"]);
        }
    }
}
