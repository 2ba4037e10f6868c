// Stand-in for the SeeMyApps loyalty and gift-card service that MiriRen (002, acquirers 1004 and
// 2003) calls: TLS on 127.0.0.1 (addressed as localhost), one <sma version="1.00"><request …/></sma>
// per connection, answered with <sma version="1.00"><response errorCode=… …><receipt>…</receipt>
// </response></sma>, then the connection is closed.
//   mono SeeMyApps.exe <port> <localhost.pfx> <pfx password> <terminal>… <account>…
//     terminal: T:<activationId>:<password>:<terminalId already issued to it>
//     account:  C:<card>:<points>:<dollars a point is worth>:<gift balance>
// It keeps terminals (TT_INIT with the activation id and password issues a new terminal id and
// deactivates the one before, which then gets 2101; an unknown id gets 206), accounts by card and
// transactions by consTransNumber (TT_VOID reverses one once; a second void gets 3505).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SeeMyApps
{
    class Terminal { public string ActivationId, Password, Id; public bool Active = true; }
    class Account { public string Card; public int Points; public decimal PointValue, Gift; }
    class Journal { public string Number, Card; public int PointsDelta; public decimal GiftDelta; public bool Voided; }

    static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly object Gate = new object();
        static readonly List<Terminal> Terminals = new List<Terminal>();
        static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        static readonly Dictionary<string, Journal> Transactions = new Dictionary<string, Journal>();
        static int lastTerminal = 7000, lastTransaction = 500000;

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SeeMyApps.exe <port> <localhost.pfx> <password> [T:activationId:password:terminalId]… [C:card:points:pointValue:gift]…");
                return 2;
            }
            foreach (string[] seed in args.Skip(3).Select(a => a.Split(':')))
            {
                if (seed[0] == "T")
                    Terminals.Add(new Terminal { ActivationId = seed[1], Password = seed[2], Id = seed[3] });
                else
                    Accounts[seed[1]] = new Account { Card = seed[1], Points = int.Parse(seed[2]), PointValue = decimal.Parse(seed[3], Inv), Gift = decimal.Parse(seed[4], Inv) };
            }
            var certificate = new X509Certificate2(args[1], args[2]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SeeMyApps stand-in on localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, certificate)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream(), false))
                {
                    ssl.ReadTimeout = 10000;
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    var text = new StringBuilder();
                    var buffer = new byte[4096];
                    int n;
                    while (text.ToString().IndexOf("</sma>", StringComparison.Ordinal) < 0 && (n = ssl.Read(buffer, 0, buffer.Length)) > 0)
                        text.Append(Encoding.UTF8.GetString(buffer, 0, n));
                    Console.WriteLine("<- " + text);
                    XElement request = XDocument.Parse(text.ToString()).Root.Element("request");
                    XElement response;
                    lock (Gate)
                        response = Answer(request);
                    string reply = new XElement("sma", new XAttribute("version", "1.00"), response).ToString(SaveOptions.DisableFormatting);
                    Console.WriteLine("-> " + reply);
                    ssl.Write(Encoding.UTF8.GetBytes(reply));
                    ssl.Flush();
                }
            }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }

        static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";
        static decimal Dollars(XElement e, string name) => decimal.TryParse(Attr(e, name), NumberStyles.Number, Inv, out decimal d) ? d : 0m;
        static string Money(decimal d) => d.ToString("0.00", Inv);

        static XElement Error(bool fr, int code, string en, string french) =>
            new XElement("response", new XAttribute("errorCode", code), new XAttribute("errorMessage", fr ? french : en));

        static XElement Answer(XElement request)
        {
            bool fr = Attr(request, "lang") == "fr";
            string type = Attr(request, "type");
            if (type == "TT_INIT")
            {
                Terminal t = Terminals.FirstOrDefault(x => x.ActivationId == Attr(request, "activationId") && x.Active);
                if (t == null || t.Password != Attr(request, "password"))
                    return Error(fr, 201, "Invalid activation id or password", "Identifiant d'activation ou mot de passe invalide");
                t.Active = false;
                var issued = new Terminal { ActivationId = t.ActivationId, Password = t.Password, Id = "TRM" + (++lastTerminal) };
                Terminals.Add(issued);
                return new XElement("response", new XAttribute("errorCode", 0), new XAttribute("terminalId", issued.Id));
            }
            Terminal terminal = Terminals.FirstOrDefault(x => x.Id == Attr(request, "terminalId"));
            if (terminal == null)
                return Error(fr, 206, "Invalid terminal id", "Numéro de terminal invalide");
            if (!terminal.Active)
                return Error(fr, 2101, "Terminal deactivated", "Terminal désactivé");
            if (type == "TT_FETCHTO")
                return new XElement("response", new XAttribute("errorCode", 0));

            string card = Attr(request, "hardwareInfo");
            if (!Accounts.TryGetValue(card, out Account account))
                return Error(fr, 3001, "Card not found", "Carte introuvable");
            string masked = "****" + card.Substring(Math.Max(0, card.Length - 4));
            int before = account.Points;
            var lines = new List<string> { "SEEMYAPPS", masked };
            var attrs = new List<XAttribute> { new XAttribute("errorCode", 0) };
            Journal journal = null;
            bool gift = type.StartsWith("TT_GC");
            switch (type)
            {
                case "TT_BALINQ":
                    lines.Add((fr ? "SOLDE POINTS: " : "POINTS BALANCE: ") + account.Points);
                    lines.Add((fr ? "VALEUR: " : "VALUE: ") + Money(account.Points * account.PointValue) + " $");
                    lines.Add((fr ? "SOLDE CARTE-CADEAU: " : "GIFT BALANCE: ") + Money(account.Gift) + " $");
                    attrs.Add(new XAttribute("pointsBalance", account.Points));
                    attrs.Add(new XAttribute("pointsBalanceValue", Money(account.Points * account.PointValue)));
                    attrs.Add(new XAttribute("giftBalance", Money(account.Gift)));
                    break;
                case "TT_REDEEM":
                {
                    decimal worth = account.Points * account.PointValue;
                    decimal gained = Math.Min(Dollars(request, "capRedeemAmount"), Math.Min(worth, Dollars(request, "amountAfterTaxes")));
                    if (gained <= 0)
                        return Error(fr, 3102, "Not enough points to redeem", "Pas assez de points à échanger");
                    int redeemed = (int)Math.Ceiling(gained / account.PointValue);
                    int earned = (int)Math.Floor(Math.Max(0, Dollars(request, "amountBeforeTaxes") - gained));
                    journal = Post(account, earned - redeemed, 0);
                    lines.Add((fr ? "POINTS ÉCHANGÉS: " : "POINTS REDEEMED: ") + redeemed);
                    lines.Add((fr ? "MONTANT ÉCHANGÉ: " : "AMOUNT REDEEMED: ") + Money(gained) + " $");
                    lines.Add((fr ? "POINTS GAGNÉS: " : "POINTS EARNED: ") + earned);
                    attrs.Add(new XAttribute("earnedPoints", earned));
                    attrs.Add(new XAttribute("pointsRedeemed", redeemed));
                    attrs.Add(new XAttribute("amountGainedFromRedeem", Money(gained)));
                    break;
                }
                case "TT_REWARD":
                {
                    int earned = (int)Math.Floor(Dollars(request, "amountBeforeTaxes"));
                    journal = Post(account, earned, 0);
                    lines.Add((fr ? "POINTS GAGNÉS: " : "POINTS EARNED: ") + earned);
                    attrs.Add(new XAttribute("earnedPoints", earned));
                    break;
                }
                case "TT_REDREF":
                {
                    decimal paid = Dollars(request, "originalPaymentAmount");
                    int returned = (int)Math.Ceiling(paid / account.PointValue);
                    int earned = (int)Math.Floor(Math.Max(0, Dollars(request, "amountBeforeTaxes") - paid));
                    journal = Post(account, returned - earned, 0);
                    lines.Add((fr ? "POINTS REMIS: " : "POINTS RETURNED: ") + returned);
                    lines.Add((fr ? "POINTS RETIRÉS: " : "POINTS REMOVED: ") + earned);
                    attrs.Add(new XAttribute("refundedEarnedPoints", earned));
                    attrs.Add(new XAttribute("refundedAmountGainedFromRedeem", Money(paid)));
                    break;
                }
                case "TT_GCLOAD":
                case "TT_GCWREF":
                {
                    decimal amount = Dollars(request, "amount");
                    journal = Post(account, 0, amount);
                    lines.Add((type == "TT_GCLOAD" ? (fr ? "RECHARGE: " : "LOAD: ") : (fr ? "REMBOURSEMENT: " : "REFUND: ")) + Money(amount) + " $");
                    attrs.Add(new XAttribute("amount", Money(amount)));
                    break;
                }
                case "TT_GCWITH":
                {
                    decimal amount = Math.Min(Dollars(request, "amount"), account.Gift);
                    if (amount <= 0)
                        return Error(fr, 3103, "Insufficient gift balance", "Solde de carte-cadeau insuffisant");
                    journal = Post(account, 0, -amount);
                    lines.Add((fr ? "RETRAIT: " : "WITHDRAWAL: ") + Money(amount) + " $");
                    attrs.Add(new XAttribute("amount", Money(amount)));
                    break;
                }
                case "TT_VOID":
                {
                    if (!Transactions.TryGetValue(Attr(request, "transNumber"), out Journal original) || original.Card != card)
                        return Error(fr, 3504, "Transaction not found", "Transaction introuvable");
                    if (original.Voided)
                        return Error(fr, 3505, "Transaction already voided", "Transaction déjà annulée");
                    original.Voided = true;
                    gift = original.GiftDelta != 0;
                    journal = Post(account, -original.PointsDelta, -original.GiftDelta);
                    lines.Add((fr ? "ANNULATION DE " : "VOID OF ") + original.Number);
                    break;
                }
                default:
                    return Error(fr, 100, "Unknown request type", "Type de requête inconnu");
            }
            if (journal != null)
            {
                attrs.Add(new XAttribute("consTransNumber", journal.Number));
                lines.Add("TRANSACTION: " + journal.Number);
            }
            if (type != "TT_BALINQ" && !gift)
            {
                attrs.Add(new XAttribute("pointsBalanceBefore", before));
                attrs.Add(new XAttribute("pointsBalanceAfter", account.Points));
                lines.Add((fr ? "NOUVEAU SOLDE: " : "NEW BALANCE: ") + account.Points);
            }
            if (gift)
            {
                attrs.Add(new XAttribute("giftBalanceAfter", Money(account.Gift)));
                lines.Add((fr ? "NOUVEAU SOLDE: " : "NEW BALANCE: ") + Money(account.Gift) + " $");
            }
            return new XElement("response", attrs, new XElement("receipt", string.Join("\n", lines)));
        }

        static Journal Post(Account account, int points, decimal gift)
        {
            account.Points += points;
            account.Gift += gift;
            var journal = new Journal { Number = (++lastTransaction).ToString(Inv), Card = account.Card, PointsDelta = points, GiftDelta = gift };
            Transactions[journal.Number] = journal;
            return journal;
        }
    }
}
