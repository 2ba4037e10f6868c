// Stands in for the Antavo loyalty service MiriRen's AntavoSoldezo client calls (/pos-* paths, JSON,
// x-api-key header). Served by LoyaltyServices.exe (see Program.cs). Points are worth 1 cent each;
// a purchase earns 10 base points per dollar paid, plus 10 % bonus for the "gold" tier.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class Antavo
    {
        public const string ApiKey = "antavo-key-7f3a";
        public const string Store = "store-042";
        const decimal PointValue = 0.01m;

        class Account { public decimal Points; public string Tier; public bool Active; }
        class Hold { public string Card; public decimal Points; public bool Released, Burned; }
        class Purchase { public string Card; public decimal Earned, Burned; public bool Refunded; }

        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>
        {
            ["AB-1234-5678-9012-3456"] = new Account { Points = 1500, Tier = "gold", Active = true },
            ["AB-2222-3333-4444-5555"] = new Account { Points = 800, Tier = "silver", Active = true },
            ["AB-9999-0000-1111-2222"] = new Account { Points = 300, Tier = "silver", Active = false },
        };
        readonly Dictionary<string, Hold> holds = new Dictionary<string, Hold>();
        readonly Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();

        public bool Serves(string path) => path.StartsWith("/pos-");

        static HttpReply Error(int status, string reason) =>
            new HttpReply(status, reason, new JObject { ["status"] = "error", ["reason"] = reason }.ToString(Newtonsoft.Json.Formatting.None));

        static HttpReply Ok(JObject o) { o["status"] = "ok"; return new HttpReply(200, "OK", o.ToString(Newtonsoft.Json.Formatting.None)); }

        static string Money(decimal points) => (points * PointValue).ToString("0.00", CultureInfo.InvariantCulture);

        decimal Spendable(string card)
        {
            decimal held = 0;
            foreach (var h in holds.Values)
                if (h.Card == card && !h.Released && !h.Burned) held += h.Points;
            return accounts[card].Points - held;
        }

        public HttpReply Handle(HttpRequestData r)
        {
            if (r.Header("x-api-key") != ApiKey)
                return Error(401, "Invalid API key");
            var body = r.Method == "POST" ? JObject.Parse(r.Body) : new JObject();
            string card = r.Method == "GET" ? r.QueryValue("bennyco_id_private") : (string)body["bennyco_id_private"];
            string txn = (string)body["transaction_id"];
            switch (r.Path)
            {
                case "/pos-scan":
                    {
                        if (string.IsNullOrEmpty(card) || !accounts.ContainsKey(card)) return Error(490, "Card not found");
                        var a = accounts[card];
                        if (!a.Active) return Error(491, "Card inactive");
                        decimal s = Spendable(card);
                        return Ok(new JObject { ["spendable_points"] = s, ["value_points"] = Money(s), ["tier_id"] = a.Tier });
                    }
                case "/pos-reserve-points":
                    {
                        if (string.IsNullOrEmpty(card) || !accounts.ContainsKey(card) || !accounts[card].Active) return Error(489, "Card not found or inactive");
                        decimal value = (decimal)body["value_reserved_points"];
                        decimal points = Math.Ceiling(value / PointValue);
                        if (points > Spendable(card)) return Error(480, "Not enough points");
                        if (holds.ContainsKey(txn)) return Error(489, "Transaction already has a reservation");
                        holds[txn] = new Hold { Card = card, Points = points };
                        return Ok(new JObject { ["reserved_points"] = points, ["value_reserved_points"] = Money(points) });
                    }
                case "/pos-release-points":
                    {
                        if (!holds.TryGetValue(txn ?? "", out var h) || h.Card != card) return Error(470, "Transaction not found");
                        if (h.Released || h.Burned) return Error(471, "Points already released");
                        h.Released = true;
                        return Ok(new JObject { ["spendable_points"] = Spendable(card) });
                    }
                case "/pos-purchase":
                    {
                        if (string.IsNullOrEmpty(card) || string.IsNullOrEmpty(txn)) return Error(450, "Empty card or transaction id");
                        if ((string)body["store_name"] != Store || body["items"] == null) return Error(452, "Missing data");
                        if (!accounts.ContainsKey(card) || !accounts[card].Active) return Error(451, "Card not found or inactive");
                        if (purchases.ContainsKey(txn)) return Error(451, "Transaction already recorded");
                        var a = accounts[card];
                        decimal burned = 0;
                        if (holds.TryGetValue(txn, out var h) && h.Card == card && !h.Released && !h.Burned)
                        {
                            burned = h.Points;
                            h.Burned = true;
                        }
                        decimal paid = (decimal)body["transaction_subtotal"] - Math.Abs((decimal)body["discount"]) - burned * PointValue;
                        decimal basePoints = Math.Max(0, Math.Floor(paid * 10));
                        decimal bonus = (string)body["tier_id"] == "gold" ? Math.Floor(basePoints / 10) : 0;
                        a.Points += basePoints + bonus - burned;
                        purchases[txn] = new Purchase { Card = card, Earned = basePoints + bonus, Burned = burned };
                        decimal s = Spendable(card);
                        return Ok(new JObject
                        {
                            ["earned_base_points"] = basePoints, ["earned_bonus_points"] = bonus, ["earned_total_points"] = basePoints + bonus,
                            ["burned_points"] = burned, ["spendable_points"] = s, ["value_points"] = Money(s),
                        });
                    }
                case "/pos-refund":
                    {
                        if (purchases.TryGetValue(txn ?? "", out var p) && p.Card == card)
                        {
                            if (p.Refunded) return Error(260, "Transaction already refunded");
                            p.Refunded = true;
                            accounts[card].Points += p.Burned - p.Earned;
                        }
                        else if (holds.TryGetValue(txn ?? "", out var h) && h.Card == card && !h.Released && !h.Burned)
                            h.Released = true;
                        else
                            return Error(469, "Transaction not found");
                        decimal s = Spendable(card);
                        return Ok(new JObject { ["spendable_points"] = s, ["value_points"] = Money(s) });
                    }
            }
            return Error(404, "Not found");
        }
    }
}
