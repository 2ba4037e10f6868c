// DataCandy stand-in (mode "datacandy"): the prepaid (gift card) and loyalty host over HTTPS.
// POST /ms2v2/trx/{branch}/fit/ takes its fields from the query and the form (MID/MPW checked,
// dispatch on PRG/TRX) and answers "KEY=value&..." with RES=1 on approval or RES=<code>&MSG=<text>.
// Money operations are pending under a TCN until "cmt&TCR=<TCN>" finalises them.
// It keeps prepaid cards (cents; promo cards with an expiry) and the committed journal by TCN.
// Seeds: <card>=<dollars>|new|promo for prepaid cards, L<card>=<points>:<first>:<last>:<phone>:<email>:<fr|en>
// for loyalty accounts.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace GiftLoyalty
{
    partial class DataCandy
    {
        class Card { public long Balance; public bool Active = true; public string Expiry = ""; }
        class Entry { public string Card; public long Delta; public bool Committed, Reversed, Activates; public Entry Cancels; }

        readonly string mid, mpw, appUser, appPassword, appKey;
        readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        readonly Dictionary<string, Entry> journal = new Dictionary<string, Entry>();
        int lastTcn = 310000;

        public DataCandy(string[] args)
        {
            mid = args[0];
            mpw = args[1];
            appUser = args[2];
            appPassword = args[3];
            appKey = args[4];
            foreach (var seed in Program.Seeds(args.Skip(5)))
                if (seed.Key.StartsWith("L"))
                    accounts[seed.Key.Substring(1)] = new Account { Points = int.Parse(seed.Value[0]), Earned = int.Parse(seed.Value[0]), First = seed.Value[1], Last = seed.Value[2], Phone = seed.Value[3], Email = seed.Value[4], Language = seed.Value[5] };
                else if (seed.Value[0] == "new" || seed.Value[0] == "promo")
                    cards[seed.Key] = new Card { Active = false, Expiry = seed.Value[0] == "promo" ? "2027-06-30" : "" };
                else
                    cards[seed.Key] = new Card { Balance = Program.Cents(seed.Value[0]).Value };
        }

        static string Reply(params (string key, object value)[] fields)
            => string.Join("&", fields.Where(f => f.value != null).Select(f => f.key + "=" + f.value));

        string Fail(bool fr, int code, string en, string french) => Reply(("LNG", fr ? "fr" : "en"), ("RES", code), ("MSG", fr ? french : en));

        public HttpReply Handle(HttpRequestData r)
        {
            if (r.Path == "/api2/cardcreation/eloyalty") return new HttpReply(VirtualCard(r)) { ContentType = "text/plain" };
            if (!r.Path.StartsWith("/ms2v2/trx/") || !r.Path.EndsWith("/fit/")) return new HttpReply("not found", 404);
            bool fr = r["LNG"] == "fr";
            string body;
            if (r["MID"] != mid || r["MPW"] != mpw) body = Fail(fr, 401, "Invalid merchant or password", "Marchand ou mot de passe invalide");
            else if (r["PRG"] == "sys" && r["TRX"] == "mer") body = Reply(("LNG", r["LNG"]), ("RES", 1), ("MNM", mid));
            else if (r["PRG"] == "ppd") body = Prepaid(r, fr);
            else body = Loyalty(r, fr);
            return new HttpReply(body) { ContentType = "text/plain" };
        }

        string Prepaid(HttpRequestData r, bool fr)
        {
            string number = r["CID"] ?? "";
            cards.TryGetValue(number, out var card);
            long amount = Program.Cents(r["AMT"]) ?? 0;
            string trx = r["TRX"];
            if (trx == "cmt")
            {
                if (!journal.TryGetValue(r["TCR"] ?? "", out var pending) || pending.Committed) return Fail(fr, 12, "Transaction not found", "Transaction introuvable");
                pending.Committed = true;
                var target = cards[pending.Card];
                target.Balance += pending.Delta;
                target.Active |= pending.Activates;
                if (pending.Cancels != null) pending.Cancels.Reversed = true;
                return Reply(("LNG", r["LNG"]), ("RES", 1), ("TCN", r["TCR"]), ("BAL", Program.Dollars(target.Balance)));
            }
            if (trx == "act")
            {
                if (card != null && card.Active) return Fail(fr, 5, "Card already active", "Carte déjà active");
                if (card == null) cards[number] = card = new Card { Active = false };
                var reply = Pending(r, number, card, amount);
                journal[lastTcn.ToString()].Activates = true;
                return reply;
            }
            if (card == null || !card.Active) return Fail(fr, 3, "Card not found", "Carte inexistante");
            switch (trx)
            {
                case "bal":
                    return Reply(("LNG", r["LNG"]), ("RES", 1), ("TCN", ++lastTcn), ("BAL", Program.Dollars(card.Balance)), ("EXP", card.Expiry == "" ? null : card.Expiry));
                case "inc":
                    return Pending(r, number, card, amount);
                case "red":
                    if (amount > card.Balance) return Fail(fr, 7, "Insufficient funds", "Fonds insuffisants");
                    return Pending(r, number, card, -amount);
                case "emp":
                    return Pending(r, number, card, -card.Balance);
                case "ccl":
                    if (!journal.TryGetValue(r["TCR"] ?? "", out var original) || original.Card != number || !original.Committed) return Fail(fr, 12, "Transaction not found", "Transaction introuvable");
                    if (original.Reversed) return Fail(fr, 13, "Transaction already cancelled", "Transaction déjà annulée");
                    return Pending(r, number, card, -original.Delta, original);
            }
            return Fail(fr, 99, "Unknown transaction", "Transaction inconnue");
        }

        /// <summary>A money operation waiting for its commit: TCN, amount and the balance it will leave.</summary>
        string Pending(HttpRequestData r, string number, Card card, long delta, Entry cancels = null)
        {
            string tcn = (++lastTcn).ToString();
            journal[tcn] = new Entry { Card = number, Delta = delta, Cancels = cancels };
            return Reply(("LNG", r["LNG"]), ("RES", 1), ("TCN", tcn), ("AMT", Program.Dollars(Math.Abs(delta))),
                ("BAL", Program.Dollars(card.Balance + delta)), ("EXP", card.Expiry == "" ? null : card.Expiry));
        }
    }
}
