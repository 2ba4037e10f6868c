// Ackroo stand-in (mode "ackroo"): the gift-card and loyalty service over HTTPS. Parameters come in
// the query string (GET) or the form body (POST); the token is checked in "Authorization: Bearer";
// device_id must be the configured device. Errors are HTTP 200 {"error":"<Key>"}. It keeps cards
// (gift, loyalty and promo balances in cents, active flag, promo expiry) and a journal by
// transaction_number with a reversed flag. Loyalty credit earns 5% of the purchase amount.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GiftLoyalty
{
    class Ackroo
    {
        class Card { public long Gift, Loyalty, Promo, Earned; public bool Active = true; public string PromoExpiry; }
        class Entry { public string Card; public long Gift, Loyalty, Promo; public bool Reversed; }

        readonly string token, device;
        readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        readonly Dictionary<string, Entry> journal = new Dictionary<string, Entry>();
        int lastTransaction = 880000;

        public Ackroo(string[] args)
        {
            token = args[0];
            device = args[1];
            foreach (var seed in Program.Seeds(args.Skip(2)))
                cards[seed.Key] = new Card { Gift = Program.Cents(seed.Value[0]).Value, Loyalty = Program.Cents(seed.Value[1]).Value, Active = seed.Value.Length < 3 };
        }

        static HttpReply Error(string key) => new HttpReply(new JObject { ["error"] = key }.ToString());

        public HttpReply Handle(HttpRequest r)
        {
            if (r.Header("Authorization") != "Bearer " + token) return Error("Unauthorized");
            if (r["device_id"] != device) return Error("DeviceInvalid");
            string number = r["cardnumber"];
            if (string.IsNullOrEmpty(number)) return Error("MissingParameter");
            cards.TryGetValue(number, out Card card);
            if (card != null) card.Earned = 0;
            long amount = Program.Cents(r["amount"]) ?? 0;
            if (r.Path == "/device/card")
            {
                if (card == null) return Error("CardInvalid");
                return Reply(card, new JObject { ["active"] = card.Active, ["gift"] = Program.Dollars(card.Gift + card.Promo), ["loyalty"] = Program.Dollars(card.Loyalty) });
            }
            if (r.Path == "/transaction/reversal")
            {
                if (!journal.TryGetValue(r["transaction_number"] ?? "", out var entry) || entry.Card != number) return Error("TxnNotFound");
                if (entry.Reversed) return Error("TxnAlreadyReversed");
                entry.Reversed = true;
                return Apply(card, -entry.Gift, -entry.Loyalty, -entry.Promo, "amount", Math.Abs(entry.Gift + entry.Loyalty + entry.Promo));
            }
            bool issue = r.Path.EndsWith("/issue");
            if (issue && card != null && card.Active) return Error("CardAlreadyActive");
            if (!issue && card == null) return Error("CardInvalid");
            if (!issue && !card.Active) return Error("CardNotActive");
            if (r.Path != "/transaction/gift/debit/cash")
            {
                if (amount < 0) return Error("TxnAmountNegative");
                if (amount == 0) return Error("TxnAmountNegligible");
            }
            if (issue)
            {
                if (card == null) cards[number] = card = new Card { Active = false };
                card.Active = true;
            }
            switch (r.Path)
            {
                case "/transaction/debit":
                case "/transaction/debit/partial":
                    long spendable = card.Gift + card.Loyalty + card.Promo;
                    if (spendable == 0 || (amount > spendable && r.Path == "/transaction/debit")) return Error("InsufficientFunds");
                    amount = Math.Min(amount, spendable);
                    long promo = Math.Min(amount, card.Promo), gift = Math.Min(amount - promo, card.Gift);
                    return Apply(card, -gift, -(amount - promo - gift), -promo, "amount_redeemed", amount);
                case "/transaction/gift/debit/cash":
                    if (card.Gift == 0) return Error("InsufficientFunds");
                    return Apply(card, -card.Gift, 0, 0, "amount_redeemed", card.Gift);
                case "/transaction/gift/credit":
                case "/transaction/gift/refund":
                case "/transaction/gift/issue":
                    return Apply(card, amount, 0, 0, "amount_funded", amount);
                case "/transaction/promo/credit":
                case "/transaction/promo/issue":
                    card.PromoExpiry = r["expiration_date"];
                    return Apply(card, 0, 0, amount, "amount_funded", amount);
                case "/transaction/loyalty/credit":
                case "/transaction/loyalty/issue":
                    long earned = (long)Math.Round(amount * 0.05m);
                    card.Earned = earned;
                    return Apply(card, 0, earned, 0, "amount_funded", earned);
            }
            return new HttpReply("{\"error\":\"NotFound\"}", 404);
        }

        /// <summary>Moves the balances, journals the move under a new transaction number and answers it.</summary>
        HttpReply Apply(Card card, long gift, long loyalty, long promo, string amountField, long amount)
        {
            card.Gift += gift; card.Loyalty += loyalty; card.Promo += promo;
            string number = (++lastTransaction).ToString();
            var entry = journal[number] = new Entry { Card = cards.First(c => c.Value == card).Key, Gift = gift, Loyalty = loyalty, Promo = promo };
            return Reply(card, new JObject
            {
                ["transaction_number"] = number,
                ["transaction_date_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                [amountField] = Program.Dollars(amount),
            });
        }

        HttpReply Reply(Card card, JObject reply)
        {
            reply["gc_balance"] = Program.Dollars(card.Gift);
            reply["el_balance"] = Program.Dollars(card.Loyalty);
            reply["promo_balance"] = Program.Dollars(card.Promo);
            if (card.Earned != 0) reply["loyalty_earned_balance"] = Program.Dollars(card.Earned);
            if (card.PromoExpiry != null) reply["promo_expiration_date"] = card.PromoExpiry;
            return new HttpReply(reply.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
