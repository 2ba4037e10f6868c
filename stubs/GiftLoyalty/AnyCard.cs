// AnyCard stand-in (mode "anycard"): the gift-card service over HTTPS. api_get_token/ takes apiKey in
// the query and Basic user:password and gives a token whose expiry (RFC 1123) is in X-Token-Expiry;
// every other call needs "Bearer <token>" (401 on a bad or expired one). Parameters come in the
// query. Replies are {"response":{"STATUS","MSG",...}}, amounts as "$12.34". It keeps cards
// (balance, PIN, active) and a journal by TRANSACTION_ID with a reversed flag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GiftLoyalty
{
    class AnyCard
    {
        class Card { public long Balance; public string Pin = ""; public bool Active = true; }
        class Entry { public string Card; public long Delta; public bool Reversed; }

        readonly string apiKey, basic, location;
        readonly int lifetimeSeconds;
        readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        readonly Dictionary<long, Entry> journal = new Dictionary<long, Entry>();
        long lastTransaction = 55000;

        public AnyCard(string[] args)
        {
            apiKey = args[0];
            basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
            location = args[3];
            lifetimeSeconds = int.Parse(args[4]);
            foreach (var seed in Program.Seeds(args.Skip(5)))
                cards[seed.Key] = new Card { Balance = Program.Cents(seed.Value[0]).Value, Pin = seed.Value.Length > 1 ? seed.Value[1] : "" };
        }

        static HttpReply Reply(JObject fields, int status = 200)
        {
            var response = new JObject { ["STATUS"] = status == 200 ? "success" : "error", ["MSG"] = "" };
            response.Merge(fields);
            return new HttpReply(new JObject { ["response"] = response }.ToString(Newtonsoft.Json.Formatting.None), status);
        }

        static HttpReply Fail(string message, int status = 200)
            => new HttpReply(new JObject { ["response"] = new JObject { ["STATUS"] = "error", ["MSG"] = message } }.ToString(Newtonsoft.Json.Formatting.None), status);

        static string Money(long cents) => "$" + Program.Dollars(cents);

        public HttpReply Handle(HttpRequest r)
        {
            string path = r.Path.Trim('/');
            if (path == "api_get_token")
            {
                if (r["apiKey"] != apiKey || r.Header("Authorization") != basic) return Fail("Invalid API credentials", 401);
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = DateTime.UtcNow.AddSeconds(lifetimeSeconds);
                var reply = Reply(new JObject { ["TOKEN"] = token });
                reply.Headers["X-Token-Expiry"] = tokens[token].ToString("R");
                return reply;
            }
            string bearer = r.Header("Authorization");
            if (!bearer.StartsWith("Bearer ") || !tokens.TryGetValue(bearer.Substring(7), out var expiry) || expiry < DateTime.UtcNow)
                return Fail("Invalid or expired token", 401);

            if (path == "api_reverse_transaction")
            {
                if (!long.TryParse(r["transId"], out long id) || !journal.TryGetValue(id, out var entry)) return Fail("Transaction not found");
                if (entry.Reversed) return Fail("Transaction already reversed");
                entry.Reversed = true;
                return Record(cards[entry.Card], entry.Card, -entry.Delta);
            }
            string number = r["card"] ?? "";
            if (!cards.TryGetValue(number, out var card) && path != "api_activate_card") return Fail("Card not found");
            if (path != "api_check_balance" && path != "api_redeem_card" && r["locId"] != location) return Fail("Invalid location");
            long amount = Program.Cents(r["amount"]) ?? 0;
            switch (path)
            {
                case "api_check_balance":
                case "api_redeem_card":
                    if (!card.Active) return Fail("Card is not active");
                    if (card.Pin != "" && r["pin"] != card.Pin) return Fail("Invalid PIN");
                    if (path == "api_check_balance") return Reply(new JObject { ["BALANCE"] = Money(card.Balance), ["RELOADABLE"] = "true" });
                    if (amount <= 0) return Fail("Invalid amount");
                    if (amount > card.Balance) return Fail("Insufficient funds");
                    return Record(card, number, -amount);
                case "api_refund_transaction":
                case "api_reload_card":
                    if (!card.Active) return Fail("Card is not active");
                    if (amount <= 0) return Fail("Invalid amount");
                    return Record(card, number, amount);
                case "api_activate_card":
                    if (card != null && card.Active) return Fail("Card is already active");
                    if (card == null) cards[number] = card = new Card();
                    card.Active = true;
                    return Record(card, number, amount);
                case "api_void_card":
                    if (!card.Active) return Fail("Card is not active");
                    card.Active = false;
                    return Reply(new JObject { ["BALANCE"] = Money(card.Balance) });
            }
            return Fail("Unknown call " + path, 404);
        }

        HttpReply Record(Card card, string number, long delta)
        {
            card.Balance += delta;
            journal[++lastTransaction] = new Entry { Card = number, Delta = delta };
            return Reply(new JObject { ["TRANSACTION_ID"] = lastTransaction, ["BALANCE"] = Money(card.Balance) });
        }
    }
}
