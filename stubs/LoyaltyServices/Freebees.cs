// Stands in for the Freebees gift-card and loyalty service MiriRen's FreebeesLegacy client calls
// (POST XML to /Lanvalia/1.1/GiftCard/{Card,Transaction} and /Lanvalia/1.1/Freebees/{Card,Transaction}).
// Served by LoyaltyServices.exe (see Program.cs). Amounts and points are in cents (1 point = 1 cent);
// money paid earns 5 %. Errors come back as ResultCode 03 with a message in the request's lang.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace StandIns
{
    public class Freebees
    {
        public const string PartnerId = "partner-9", LocationId = "loc-31", SecurityKey = "fb-secret-55";

        class GiftCard { public int Balance; public bool Active; }
        class Member { public string First, Last; public int Freebees, Exclusive; public bool MaySpend; }
        class Entry
        {
            public string Card, Invoice, Workstation; public bool Gift, Voided, Refunded;
            public int Delta;                       // gift card: change of balance
            public int Spent, Earned, Exclusive, Money; // loyalty: points spent (freebees then exclusive), earned; money paid
            public bool Activation;
        }

        readonly Dictionary<string, GiftCard> cards = new Dictionary<string, GiftCard>
        {
            ["6001000000000001"] = new GiftCard { Balance = 5000, Active = true },
            ["6001000000000002"] = new GiftCard { Balance = 2500, Active = true },
            ["6001000000000003"] = new GiftCard { Balance = 0, Active = false },
            ["6001000000000004"] = new GiftCard { Balance = 1875, Active = true },
        };
        readonly Dictionary<string, Member> members = new Dictionary<string, Member>
        {
            ["7001000000000001"] = new Member { First = "Marie", Last = "Tremblay", Freebees = 1800, Exclusive = 700, MaySpend = true },
            ["7001000000000002"] = new Member { First = "John", Last = "Smith", Freebees = 400, Exclusive = 0, MaySpend = true },
            ["7001000000000003"] = new Member { First = "Paul", Last = "Roy", Freebees = 900, Exclusive = 0, MaySpend = false },
        };
        readonly Dictionary<string, Entry> journal = new Dictionary<string, Entry>();
        int nextAuthorization = 880001;

        public bool Serves(string path) => path.StartsWith("/Lanvalia/1.1/GiftCard/") || path.StartsWith("/Lanvalia/1.1/Freebees/");

        static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            ["E1001"] = new[] { "Invalid credentials", "Identifiants invalides" },
            ["E2001"] = new[] { "Card not found", "Carte introuvable" },
            ["E2002"] = new[] { "Card number missing", "Numéro de carte manquant" },
            ["E2003"] = new[] { "Card inactive", "Carte inactive" },
            ["E2004"] = new[] { "Card already active", "Carte déjà active" },
            ["E3001"] = new[] { "Insufficient balance", "Solde insuffisant" },
            ["E3002"] = new[] { "Transaction not found", "Transaction introuvable" },
            ["E3003"] = new[] { "Transaction already cancelled", "Transaction déjà annulée" },
            ["E3004"] = new[] { "Points may not be spent", "Utilisation des points non autorisée" },
            ["E3005"] = new[] { "Not enough points", "Points insuffisants" },
            ["E9000"] = new[] { "Unknown action", "Action inconnue" },
        };

        static HttpReply Xml(XElement root) => new HttpReply(200, "OK", root.ToString(SaveOptions.DisableFormatting), "application/xml");

        static XElement Result(string code) => new XElement("Result", new XElement("ResultCode", code), new XElement("ResultMsg", code == "00" ? "OK" : "ERROR"));

        static HttpReply Fail(string rootName, string code, string lang)
        {
            var text = Texts[code][lang == "fr" ? 1 : 0];
            return Xml(new XElement(rootName, new XElement("Result", new XElement("ResultCode", "03"), new XElement("ResultMsg", text),
                new XElement("Errors", new XElement("Error", new XElement("Code", code), new XElement("ShortMsg", text))))));
        }

        static int Int(XElement e, string name) => int.Parse((string)e?.Element(name) ?? "0");

        public HttpReply Handle(HttpRequestData r)
        {
            var req = XElement.Parse(r.Body);
            string lang = (string)req.Attribute("lang");
            string rootName = req.Name == "CardRequest" ? "CardResponse" : "PosResponse";
            if ((string)req.Attribute("PartnerId") != PartnerId || (string)req.Attribute("LocationId") != LocationId || (string)req.Attribute("SecurityKey") != SecurityKey)
                return Fail(rootName, "E1001", lang);
            bool gift = r.Path.Contains("/GiftCard/");
            if (r.Path.EndsWith("/Card"))
                return gift ? GiftBalance((string)req.Element("CardNumber"), lang) : LoyaltyBalance((string)req.Element("CardNumber"), lang);
            string card = (string)req.Attribute("CardNo");
            string action = (string)req.Attribute("ActionType");
            var invoice = req.Element("Invoice");
            if (string.IsNullOrEmpty(card)) return Fail(rootName, "E2002", lang);
            if (action == "02")
                return Void(gift, card, invoice, lang);
            if (action == "03" && !gift)
                return LinkedRefund(card, invoice, lang);
            return gift ? GiftTransaction(card, action, invoice, lang) : LoyaltyTransaction(card, action, invoice, lang);
        }

        HttpReply GiftBalance(string card, string lang)
        {
            if (string.IsNullOrEmpty(card)) return Fail("CardResponse", "E2002", lang);
            if (!cards.TryGetValue(card, out var c)) return Fail("CardResponse", "E2001", lang);
            return Xml(new XElement("CardResponse", Result("00"),
                new XElement("Card", new XElement("Number", card), new XElement("Balance", c.Balance), new XElement("Active", c.Active ? 1 : 0))));
        }

        HttpReply LoyaltyBalance(string card, string lang)
        {
            if (string.IsNullOrEmpty(card)) return Fail("CardResponse", "E2002", lang);
            if (!members.TryGetValue(card, out var m)) return Fail("CardResponse", "E2001", lang);
            return Xml(new XElement("CardResponse", Result("00"),
                new XElement("Card", new XElement("FirstName", m.First), new XElement("LastName", m.Last),
                    new XElement("FreebeesBalance", m.Freebees), new XElement("ExclusiveBalance", m.Exclusive),
                    new XElement("TotalBalance", m.Freebees + m.Exclusive), new XElement("SpendPointsIsAuthorized", m.MaySpend ? 1 : 0))));
        }

        string Record(Entry e)
        {
            string auth = (nextAuthorization++).ToString();
            journal[auth] = e;
            return auth;
        }

        /// <summary>The invoice sent back: the request's invoice fields plus the authorization number.</summary>
        static XElement Invoice(XElement sent, string auth, params XElement[] extra)
        {
            var inv = new XElement("Invoice", sent?.Elements().Select(e => new XElement(e)));
            foreach (var x in extra)
            {
                inv.Element(x.Name)?.Remove();
                inv.Add(x);
            }
            inv.Add(new XElement("AuthorizationNo", auth));
            return inv;
        }

        static XElement Balances(int oldBalance, int newBalance) =>
            new XElement("Transaction", new XElement("OldBalance", oldBalance), new XElement("NewBalance", newBalance));

        HttpReply GiftTransaction(string card, string action, XElement invoice, string lang)
        {
            if (!cards.TryGetValue(card, out var c)) return Fail("PosResponse", "E2001", lang);
            int old = c.Balance, delta;
            switch (action)
            {
                case "01": case "04": delta = -Int(invoice, "Total"); break;   // 04 carries a negative total: a credit
                case "05": delta = Int(invoice, "Total"); break;
                case "06": delta = -c.Balance; break;
                case "07":
                    if (c.Active) return Fail("PosResponse", "E2004", lang);
                    c.Active = true;
                    return Xml(new XElement("PosResponse", Result("00"),
                        Invoice(invoice, Record(new Entry { Gift = true, Card = card, Activation = true, Invoice = (string)invoice?.Element("InvoiceNo"), Workstation = (string)invoice?.Element("WorkstationID") })),
                        Balances(old, old)));
                default: return Fail("PosResponse", "E9000", lang);
            }
            if (!c.Active) return Fail("PosResponse", "E2003", lang);
            if (old + delta < 0) return Fail("PosResponse", "E3001", lang);
            c.Balance += delta;
            string auth = Record(new Entry { Gift = true, Card = card, Delta = delta, Invoice = (string)invoice?.Element("InvoiceNo"), Workstation = (string)invoice?.Element("WorkstationID") });
            return Xml(new XElement("PosResponse", Result("00"), Invoice(invoice, auth), Balances(old, c.Balance)));
        }

        HttpReply LoyaltyTransaction(string card, string action, XElement invoice, string lang)
        {
            if (action != "01" && action != "04") return Fail("PosResponse", "E9000", lang);
            if (!members.TryGetValue(card, out var m)) return Fail("PosResponse", "E2001", lang);
            int points = Int(invoice, "FreeBeesPaid"), money = Int(invoice, "MoneyPaid");
            if (points > 0 && !m.MaySpend) return Fail("PosResponse", "E3004", lang);
            if (points > m.Freebees + m.Exclusive) return Fail("PosResponse", "E3005", lang);
            // Points are spent from the Freebees balance first, then the Exclusive one; a negative
            // amount (a manual refund) gives them back to Freebees.
            int fromFreebees = points > 0 ? Math.Min(points, m.Freebees) : points;
            var e = new Entry { Card = card, Spent = fromFreebees, Exclusive = points - fromFreebees, Earned = money / 20, Money = money, Invoice = (string)invoice?.Element("InvoiceNo"), Workstation = (string)invoice?.Element("WorkstationID") };
            return Xml(new XElement("PosResponse", Result("00"), Invoice(invoice, Record(e)), Apply(m, e, 1)));
        }

        /// <summary>Applies an entry to a member (sign -1 undoes it) and describes the balances.</summary>
        static XElement Apply(Member m, Entry e, int sign)
        {
            int oldF = m.Freebees, oldX = m.Exclusive;
            m.Freebees += sign * (e.Earned - e.Spent);
            m.Exclusive -= sign * e.Exclusive;
            Func<string, int, int, int, int, XElement> part = (name, o, n, added, received) => new XElement(name,
                new XElement("OldBalance", o), new XElement("NewBalance", n), new XElement("PointsAdded", added), new XElement("PointsReceived", received));
            return new XElement("Transaction",
                part("Freebees", oldF, m.Freebees, sign * e.Earned, -sign * e.Spent),
                part("Exclusive", oldX, m.Exclusive, 0, -sign * e.Exclusive),
                part("Total", oldF + oldX, m.Freebees + m.Exclusive, sign * e.Earned, -sign * (e.Spent + e.Exclusive)));
        }

        Entry Find(XElement invoice, string prefix, string card, out string code)
        {
            code = null;
            if (!journal.TryGetValue((string)invoice?.Element(prefix + "AuthorizationNo") ?? "", out var e) || e.Card != card
                || e.Invoice != (string)invoice.Element(prefix + "InvoiceNo") || e.Workstation != (string)invoice.Element(prefix + "WorkstationID"))
                code = "E3002";
            else if (e.Voided || e.Refunded)
                code = "E3003";
            return e;
        }

        HttpReply Void(bool gift, string card, XElement invoice, string lang)
        {
            var e = Find(invoice, "Cancel", card, out string code);
            if (code == null && e.Gift != gift) code = "E3002";
            if (code != null) return Fail("PosResponse", code, lang);
            e.Voided = true;
            var auth = Record(new Entry { Gift = gift, Card = card, Voided = true });
            if (!gift)
                return Xml(new XElement("PosResponse", Result("00"), Invoice(invoice, auth), Apply(members[card], e, -1)));
            var c = cards[card];
            int old = c.Balance;
            if (e.Activation) c.Active = false;
            c.Balance -= e.Delta;
            return Xml(new XElement("PosResponse", Result("00"), Invoice(invoice, auth), Balances(old, c.Balance)));
        }

        HttpReply LinkedRefund(string card, XElement invoice, string lang)
        {
            var e = Find(invoice, "Refund", card, out string code);
            if (code == null && e.Gift) code = "E3002";
            if (code != null) return Fail("PosResponse", code, lang);
            e.Refunded = true;
            var auth = Record(new Entry { Card = card, Refunded = true });
            return Xml(new XElement("PosResponse", Result("00"),
                Invoice(invoice, auth, new XElement("FreeBeesPaid", e.Spent + e.Exclusive), new XElement("MoneyPaid", e.Money)), Apply(members[card], e, -1)));
        }
    }
}
