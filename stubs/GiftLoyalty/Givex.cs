// Givex stand-in (mode "givex"): the gift-card host over a TLS socket. A request is
// STX code[;iter] FS lang FS txCode FS user FS password FS fields ETX (ISO-8859-1); the reply is
// STX code[;iter] FS txCode FS result FS values ETX, result "0" = approved, otherwise an error text.
// It keeps cards (balance, PIN, active, expiry) and a journal by reference; a ";2" retry of a
// (user, txCode, code) already done gets the same answer without being done twice.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Text;

namespace GiftLoyalty
{
    class Givex
    {
        class Card { public string Number, Pin = ""; public long Balance; public bool Active = true; public string Expiry = "2030-12-31"; }
        class Entry { public string Card; public long Delta; public bool Reversed; }

        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        readonly string user, password;
        readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();
        readonly Dictionary<string, Entry> journal = new Dictionary<string, Entry>();
        readonly Dictionary<string, string> done = new Dictionary<string, string>();
        int lastReference = 7000100, lastCard = 603400000;

        public Givex(string[] args)
        {
            user = args[0];
            password = args[1];
            foreach (var seed in Program.Seeds(args.Skip(2)))
                cards[seed.Key] = new Card { Number = seed.Key, Balance = Program.Cents(seed.Value[0]).Value, Pin = seed.Value.Length > 1 ? seed.Value[1] : "" };
        }

        public void Serve(SslStream ssl)
        {
            var buffer = new List<byte>();
            int b;
            while ((b = ssl.ReadByte()) >= 0 && b != 3)
                if (b != 2) buffer.Add((byte)b);
            string[] fields = Latin1.GetString(buffer.ToArray()).Split('\x1C');
            string head = fields[0];
            string[] values;
            lock (this)
                values = Answer(head.Substring(0, 3), head.Length > 3 ? head.Substring(4) : "", fields.Skip(1).ToArray());
            Console.WriteLine(string.Join("|", fields) + " -> " + string.Join("|", values));
            byte[] reply = Latin1.GetBytes("\x02" + head + "\x1C" + string.Join("\x1C", values) + "\x03");
            ssl.Write(reply, 0, reply.Length);
            ssl.Flush();
        }

        string[] Answer(string code, string iter, string[] f)
        {
            bool fr = f[0] == "fr";
            string txCode = f[1];
            string[] Fail(string result, string en, string french) => new[] { txCode, result, fr ? french : en };
            if (f[2] != user || f[3] != password)
                return Fail("8", "Invalid user or password", "Utilisateur ou mot de passe invalide");
            string key = f[2] + "/" + txCode + "/" + code;
            if (iter == "C")
            {
                if (done.ContainsKey(key) && journal.TryGetValue(done[key].Split('\x1C')[2].Split(':')[0], out var cancelled) && !cancelled.Reversed)
                    Reverse(cancelled);
                done.Remove(key);
                return Fail("1", "Transaction cancelled", "Transaction annulée");
            }
            if (iter != "" && done.TryGetValue(key, out var earlier))
                return earlier.Split('\x1C');

            string[] answer;
            Card card;
            long amount;
            switch (code)
            {
                case "994":
                    if (!cards.TryGetValue(f[4], out card) || !card.Active) return Fail("2", "Card not found", "Carte inexistante");
                    if (card.Pin != "" && f[5] != card.Pin) return Fail("3", "Invalid PIN", "NIP invalide");
                    return new[] { txCode, "0", Program.Dollars(card.Balance), "0", card.Expiry, "CAD", "", fr ? "Merci" : "Thank you" };
                case "902":
                    if (!cards.TryGetValue(f[4], out card) || !card.Active) return Fail("2", "Card not found", "Carte inexistante");
                    if (card.Pin != "" && f[6] != card.Pin) return Fail("3", "Invalid PIN", "NIP invalide");
                    amount = Program.Cents(f[5]).Value;
                    if (card.Balance == 0) return Fail("4", "Insufficient funds", "Fonds insuffisants");
                    if (amount > card.Balance)
                    {
                        long available = card.Balance;
                        Record(card, -available);
                        answer = new[] { txCode, "9", fr ? "Encaissement partiel" : "Partial redemption", Program.Dollars(available), "0.00" };
                        break;
                    }
                    answer = new[] { txCode, "0", Record(card, -amount), Program.Dollars(amount), Program.Dollars(card.Balance), card.Expiry, fr ? "Merci" : "Thank you" };
                    break;
                case "907":
                    if (!journal.TryGetValue(f[6], out var entry) || entry.Card != f[4]) return Fail("5", "Transaction not found", "Transaction introuvable");
                    if (entry.Reversed) return Fail("6", "Transaction already cancelled", "Transaction déjà annulée");
                    Reverse(entry);
                    card = cards[entry.Card];
                    answer = new[] { txCode, "0", Record(card, 0), Program.Dollars(card.Balance), card.Expiry, fr ? "Merci" : "Thank you" };
                    break;
                case "905":
                    if (!cards.TryGetValue(f[4], out card) || !card.Active) return Fail("2", "Card not found", "Carte inexistante");
                    amount = Program.Cents(f[5]).Value;
                    answer = new[] { txCode, "0", Record(card, amount), Program.Dollars(card.Balance), card.Expiry, fr ? "Merci" : "Thank you" };
                    break;
                case "906":
                    if (cards.TryGetValue(f[4], out card) && card.Active) return Fail("7", "Card already active", "Carte déjà active");
                    if (card == null) cards[f[4]] = card = new Card { Number = f[4] };
                    card.Active = true;
                    card.Pin = f[8] != "" ? f[8] : f[4].Substring(f[4].Length - 4);
                    amount = Program.Cents(f[5]).Value;
                    answer = new[] { txCode, "0", Record(card, amount) + ":" + card.Pin, Program.Dollars(card.Balance), card.Expiry, fr ? "Merci" : "Thank you" };
                    break;
                case "904":
                    card = new Card { Number = (++lastCard).ToString() + "0000001", Pin = (lastCard % 10000).ToString("0000") };
                    cards[card.Number] = card;
                    amount = Program.Cents(f[4]).Value;
                    answer = new[] { txCode, "0", Record(card, amount) + ":" + card.Pin, card.Number, Program.Dollars(card.Balance), card.Expiry, fr ? "Merci" : "Thank you" };
                    break;
                default:
                    return Fail("99", "Unknown transaction", "Transaction inconnue");
            }
            done[key] = string.Join("\x1C", answer);
            return answer;
        }

        /// <summary>Applies delta to the card and journals it under a new reference, which it returns.</summary>
        string Record(Card card, long delta)
        {
            card.Balance += delta;
            string reference = (++lastReference).ToString();
            journal[reference] = new Entry { Card = card.Number, Delta = delta };
            return reference;
        }

        void Reverse(Entry entry)
        {
            cards[entry.Card].Balance -= entry.Delta;
            entry.Reversed = true;
        }
    }
}
