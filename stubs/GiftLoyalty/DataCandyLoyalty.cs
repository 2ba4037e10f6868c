// DataCandy stand-in, loyalty part: PRG=loy (bal, acc, red, cmt, ccl, rdi, rrd, pra), PRG=sys (pfi)
// and the e-loyalty virtual card (POST /api2/cardcreation/eloyalty with Basic). Accounts earn 10 points
// per eligible dollar (100 points = $1); the "Coffee club" program gives a free coffee reward for every
// $50.00 spent; promotions: 10% off a purchase of $20.00 or more, $2.00 off when a MUFFIN is bought.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using StandIns;

namespace GiftLoyalty
{
    partial class DataCandy
    {
        class Reward { public string Sku, Label, Rid; }
        class Account
        {
            public int Points, Earned; public long Spent;
            public string First = "", Last = "", Phone = "", Email = "", Language = "en";
            public List<Reward> Rewards = new List<Reward>();
        }
        class Move { public string Card; public int Points; public long Spent; public decimal Dollars; public bool Committed, Reversed; }

        const long ProgramThreshold = 5000;
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Move> moves = new Dictionary<string, Move>();
        int lastCard = 700000100, lastRid = 90;

        static string D(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        string Balances(Account a) => Reply(("PTT", a.Earned), ("BLT", D(a.Earned / 100m)), ("PTA", a.Points), ("BLA", D(a.Points / 100m)),
            ("LOYREDEEMABLE", a.Points > 0 ? "yes" : "no"));

        string Loyalty(HttpRequestData r, bool fr)
        {
            string lng = r["LNG"];
            if (r["PRG"] == "sys" && r["TRX"] == "pfi")
            {
                var found = accounts.Where(a => (r["CID"] != null && a.Key == r["CID"]) || (r["PHN"] != null && a.Value.Phone == r["PHN"])
                    || (r["EML"] != null && a.Value.Email.Equals(r["EML"], StringComparison.OrdinalIgnoreCase))).ToList();
                if (found.Count == 0) return Fail(fr, 4, "Profile not found", "Profil introuvable");
                return Reply(("LNG", lng), ("RES", 1)) + string.Concat(found.Select((a, n) => "&" + Reply(($"PRL[{n}][CID]", a.Key),
                    ($"PRL[{n}][FNM]", a.Value.First), ($"PRL[{n}][LNM]", a.Value.Last), ($"PRL[{n}][PHN]", a.Value.Phone), ($"PRL[{n}][LNG]", a.Value.Language))));
            }
            if (r["PRG"] != "loy") return Fail(fr, 99, "Unknown transaction", "Transaction inconnue");
            string number = r["CID"] ?? "";
            if (!accounts.TryGetValue(number, out var account)) return Fail(fr, 3, "Card not found", "Carte inexistante");
            string ok = Reply(("LNG", lng), ("RES", 1));
            decimal amount = decimal.Parse(string.IsNullOrEmpty(r["AMT"]) ? "0" : r["AMT"], CultureInfo.InvariantCulture);
            switch (r["TRX"])
            {
                case "bal":
                    return ok + "&" + Balances(account);
                case "acc":
                {
                    decimal eligible = amount;
                    var items = Regex.Matches(r.Body, @"<amt>([\d.]+)</amt><eligible_for_accumulation>(true|false)</eligible_for_accumulation>");
                    if (items.Count > 0)
                        eligible = items.Cast<Match>().Where(m => m.Groups[2].Value == "true").Sum(m => decimal.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    eligible = Math.Max(0, Math.Min(eligible, amount) - Dollars(r["RAM"]) - Dollars(r["DAM"]));
                    var move = new Move { Card = number, Points = (int)Math.Floor(eligible * 10), Spent = (long)(eligible * 100), Dollars = eligible, Committed = true };
                    Apply(account, move, 1);
                    string tcn = (++lastTcn).ToString();
                    moves[tcn] = move;
                    return ok + "&" + Reply(("TCN", tcn), ("AMT", D(eligible)), ("PTS", move.Points)) + "&" + Balances(account)
                        + "&" + Reply(("CTM0", fr ? $"Vous avez gagné {move.Points} points" : $"You earned {move.Points} points"));
                }
                case "red":
                {
                    int points = (int)(amount * 100);
                    if (points <= 0 || points > account.Points) return Fail(fr, 7, "Insufficient points", "Points insuffisants");
                    string tcn = (++lastTcn).ToString();
                    moves[tcn] = new Move { Card = number, Points = -points, Dollars = amount };
                    return ok + "&" + Reply(("TCN", tcn), ("AMT", D(amount)), ("PTT", account.Earned), ("BLT", D(account.Earned / 100m)),
                        ("PTA", account.Points - points), ("BLA", D((account.Points - points) / 100m)), ("LOYREDEEMABLE", account.Points > points ? "yes" : "no"));
                }
                case "cmt":
                {
                    if (!moves.TryGetValue(r["TCR"] ?? "", out var move) || move.Committed || move.Card != number) return Fail(fr, 12, "Transaction not found", "Transaction introuvable");
                    move.Committed = true;
                    Apply(account, move, 1);
                    return ok + "&" + Reply(("TCN", r["TCR"])) + "&" + Balances(account);
                }
                case "ccl":
                {
                    if (!moves.TryGetValue(r["TCR"] ?? "", out var move) || !move.Committed || move.Card != number) return Fail(fr, 12, "Transaction not found", "Transaction introuvable");
                    if (move.Reversed) return Fail(fr, 13, "Transaction already cancelled", "Transaction déjà annulée");
                    move.Reversed = true;
                    Apply(account, move, -1);
                    return ok + "&" + Reply(("TCN", ++lastTcn), ("AMT", D(move.Dollars))) + "&" + Balances(account);
                }
                case "rdi":
                {
                    var fields = new List<(string, object)> { ("LOYREDEEMABLE", account.Points > 0 ? "yes" : "no") };
                    for (int n = 0; n < account.Rewards.Count; n++)
                    {
                        var w = account.Rewards[n];
                        fields.Add(($"RWM[{n}][RWISKU]", w.Sku)); fields.Add(($"RWM[{n}][RWILBLEN]", w.Label)); fields.Add(($"RWM[{n}][RWILBLFR]", "CAFE GRATUIT"));
                        fields.Add(($"RWM[{n}][RWIEXP]", "2027-12-31")); fields.Add(($"RWM[{n}][RID]", w.Rid));
                    }
                    fields.Add(("CRP[0][NAME]", "Coffee club")); fields.Add(("CRP[0][COUNTER][0][TYPE]", "Spending"));
                    fields.Add(("CRP[0][COUNTER][0][VALUE_IN_CENTS]", account.Spent)); fields.Add(("CRP[0][COUNTER][0][THRESHOLD_IN_CENTS]", ProgramThreshold));
                    return ok + "&" + Reply(fields.ToArray());
                }
                case "rrd":
                {
                    var reward = account.Rewards.FirstOrDefault(w => w.Sku == r["SKU"] && (r["RID"] == null || w.Rid == r["RID"]));
                    if (reward == null) return Fail(fr, 9, "Reward not available", "Récompense non disponible");
                    account.Rewards.Remove(reward);
                    return ok + "&" + Reply(("TCN", ++lastTcn), ("RWILBL", fr ? "CAFE GRATUIT" : reward.Label), ("SKU", reward.Sku));
                }
                case "pra":
                {
                    var promos = new List<(string name, string id, string type, string value)>();
                    if (amount >= 20) promos.Add((fr ? "10% DE RABAIS DES 20$" : "10% OFF $20 AND MORE", "501", "percent", "0.10"));
                    if (r.Body.Contains("<ipc>MUFFIN</ipc>")) promos.Add((fr ? "2$ DE RABAIS SUR LES MUFFINS" : "$2 OFF MUFFINS", "502", "amount", "2.00"));
                    return ok + string.Concat(promos.Select((p, n) => "&" + Reply(($"PRI[{n}][NAME]", p.name), ($"PRI[{n}][ID]", p.id), ($"PRI[{n}][TYPE]", p.type), ($"PRI[{n}][VALUE]", p.value))));
                }
            }
            return Fail(fr, 99, "Unknown transaction", "Transaction inconnue");
        }

        static decimal Dollars(string text) => string.IsNullOrEmpty(text) ? 0 : decimal.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Applies (sign 1) or reverses (sign -1) a move's points and spending; crossing the program threshold gives a reward.</summary>
        void Apply(Account account, Move move, int sign)
        {
            account.Points += sign * move.Points;
            if (move.Points > 0) account.Earned += sign * move.Points;
            account.Spent += sign * move.Spent;
            for (; account.Spent >= ProgramThreshold; account.Spent -= ProgramThreshold)
                account.Rewards.Add(new Reward { Sku = "1001", Label = "FREE COFFEE", Rid = (++lastRid).ToString() });
        }

        string VirtualCard(HttpRequestData r)
        {
            if (r.Header("Authorization") != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(appUser + ":" + appPassword)))
                return "<response status=\"error\" message=\"Unauthorized\"/>";
            if (string.IsNullOrEmpty(r["application_key"]) || string.IsNullOrEmpty(r["card_format_id"]))
                return "<response status=\"error\" message=\"Missing parameter\"/>";
            if (r["application_key"] != appKey)
                return "<response status=\"error\" message=\"Unauthorized\"/>";
            string card = (++lastCard).ToString() + "000001";
            accounts[card] = new Account { Language = r["lang"] ?? "en" };
            return "<response status=\"ok\"><card card_id=\"" + card + "\" format=\"" + r["card_format_id"] + "\"/></response>";
        }
    }
}
