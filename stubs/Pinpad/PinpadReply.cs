// Stand-in for a card terminal (pinpad): computes the terminal's caret reply to a pinpad request
// (transactiontype^…^baseamount^…), as used by the TCP and serial stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Pinpad
{
    public class PinpadReply
    {
        /// <summary>A base amount of 51.00 (5100 cents) is declined with response code 51.</summary>
        public const string DeclineAmount = "5100";

        private static readonly string[] CardTypes = { "sale", "refund", "voidsale", "voidreturn", "preauth", "finalize", "tipadjust", "voidpreauth", "adjustpreauth", "voidfinalize", "adjustauth", "adjustfinalize", "gettoken" };
        private static readonly string[] TerminalTypes = { "ping", "closebatch", "summary", "settlement", "report", "reprint" };

        private int invoice = 1000;
        /// <summary>The approved sales and refunds by the POS's invoice number, which a void (reversal) finds.</summary>
        private readonly Dictionary<string, long> journal = new Dictionary<string, long>();

        /// <summary>The key/value pairs of a caret body ("k^v^k^v…").</summary>
        public static Dictionary<string, string> Fields(string body)
        {
            string[] t = body.Split('^');
            var fields = new Dictionary<string, string>();
            for (int i = 0; i + 1 < t.Length; i += 2) fields[t[i]] = t[i + 1];
            return fields;
        }

        /// <summary>
        /// Approves card transactions (response code 00) with a running invoice number, a masked
        /// test VISA card, the total (base + tip) and receipts; declines the decline amount;
        /// answers terminal operations with a report receipt; an unknown type gets code 98.
        /// </summary>
        public string Reply(string body)
        {
            Dictionary<string, string> f = Fields(body);
            string type = Get(f, "transactiontype");
            int inv = Interlocked.Increment(ref invoice);
            var r = new List<string>();

            if (CardTypes.Contains(type))
            {
                long total = Cents(Get(f, "baseamount")) + Cents(Get(f, "tipamount"));
                bool declined = Get(f, "baseamount") == DeclineAmount;
                string amount = (total / 100) + "." + (total % 100).ToString("00");
                string approval = declined ? "" : "A" + inv.ToString("00000");
                Func<string, string> receipt = copy => string.Join("\n", "RENLAREX TEST TERMINAL", type.ToUpper() + "  $" + amount, "VISA 411111******1111", declined ? "DECLINED 51" : "APPROVED " + approval, "INVOICE " + inv, copy);
                r.AddRange(new[] { "cardaccount", "411111******1111", "cardissuercode", "411111", "totalamount", total.ToString(), "approvalcode", approval,
                    "responsecode", declined ? "51" : "00", "responsedetails", declined ? "DECLINED" : "APPROVED", "invoicenumber", inv.ToString(),
                    "cardholdername", "TEST CARD", "entrymode", "CHIP", "tipamount", Get(f, "tipamount"),
                    "customerreceipt", receipt("CUSTOMER COPY"), "merchantreceipt", receipt("MERCHANT COPY") });
                if (!declined && (type == "sale" || type == "refund"))
                    lock (journal) journal[Get(f, "invoicenumber")] = type == "sale" ? total : -total;
                if (type == "gettoken")
                    r.AddRange(new[] { "tokendata", Convert.ToBase64String(Encoding.UTF8.GetBytes("token=TK" + inv + "&expdate=1230&name=TEST CARD")) });
            }
            else if (TerminalTypes.Contains(type))
            {
                string what = type + (f.ContainsKey("reporttype") ? " " + f["reporttype"] : "") + (f.ContainsKey("reprinttype") ? " " + f["reprinttype"] : "");
                // First Data reads its report under its own key, and the log it asks for with terminallog^1.
                if (type == "settlement" || type == "summary")
                    r.AddRange(new[] { type + "report", Report(type == "settlement") });
                if (Get(f, "terminallog") == "1")
                    r.AddRange(new[] { "terminallog", string.Join("\n", "TERMINAL LOG", "MERCHANT " + Get(f, "merchantid"), "LAST INVOICE " + (inv - 1), "") });
                r.AddRange(new[] { "responsecode", "00", "responsedetails", what.ToUpper() + " OK", "totalamount", "0",
                    "reportreceipt", string.Join("\n", "RENLAREX TEST TERMINAL", what.ToUpper(), "MERCHANT " + Get(f, "merchantid"), "DATE " + Get(f, "transactiondate") + " " + Get(f, "transactiontime")) });
            }
            else if (type == "void")
            {
                // The reversal of a sale or refund by its invoice number (First Data), approved once.
                long total;
                bool found;
                lock (journal) found = journal.TryGetValue(Get(f, "invoicenumber"), out total) && journal.Remove(Get(f, "invoicenumber"));
                r.AddRange(new[] { "responsecode", found ? "00" : "58", "responsedetails", found ? "VOIDED" : "NO SUCH INVOICE", "totalamount", Math.Abs(total).ToString(),
                    "approvalcode", found ? "V" + inv.ToString("00000") : "", "invoicenumber", Get(f, "invoicenumber") });
            }
            else
            {
                r.AddRange(new[] { "responsecode", "98", "responsedetails", "INVALID TRANSACTION TYPE" });
            }
            return string.Join("^", r);
        }

        /// <summary>The totals of the journal; a settlement also closes it.</summary>
        private string Report(bool settle)
        {
            lock (journal)
            {
                var sales = journal.Values.Where(v => v > 0).ToList();
                var refunds = journal.Values.Where(v => v < 0).ToList();
                Func<long, string> money = c => "$" + (Math.Abs(c) / 100) + "." + (Math.Abs(c) % 100).ToString("00");
                // Its lines are framed by line feeds, as the terminal prints them.
                string report = string.Join("\n", "", settle ? "SETTLEMENT" : "SUMMARY", "SALES " + sales.Count + " " + money(sales.Sum()),
                    "REFUNDS " + refunds.Count + " " + money(refunds.Sum()), "NET " + (journal.Values.Sum() < 0 ? "-" : "") + money(journal.Values.Sum()), "");
                if (settle) journal.Clear();
                return report;
            }
        }

        private static string Get(Dictionary<string, string> f, string key)
        {
            string v;
            return f.TryGetValue(key, out v) ? v : "";
        }

        private static long Cents(string s)
        {
            long v;
            return long.TryParse(s, out v) ? v : 0;
        }
    }
}
