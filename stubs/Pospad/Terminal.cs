// The P400 terminal's side of the POSPAD protocol: frames code<FS>field...<EOT>, answered with a
// 3-digit status and its fields. State: its ids, whether it is initialized, the running approval and
// sequence numbers, the open batch (journal of approved transactions), the last response, the tip,
// extended (iPP320) and BIN configuration, and the transaction waiting for a retry or a host answer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pospad
{
    public class Terminal
    {
        public const char FS = (char)0x1C, EOT = (char)0x04;
        public const int DeclineAmount = 5100;
        /// <summary>The first attempt of this amount is answered 051 (retry requested).</summary>
        public const int RetryAmount = 5151;
        /// <summary>
        /// Every transaction, card read (code 41) and receipt in this stub reports this one fixed
        /// card number, whereas a real terminal reports the card that was presented.
        /// </summary>
        const string Pan = "4512000000001234";

        public Action<string> Log = s => { };
        public string Merchant = "", TerminalId = "";
        public bool Initialized = true;
        /// <summary>SPT mode: a sale's host message goes out through the link and the host answers.</summary>
        public bool HostRelay;

        public readonly List<string> Bins = new List<string>();
        public readonly List<string> ExtConfig = new List<string>();
        public string TipConfig = "";
        public int CodeDownloads;

        class Txn { public string Code, Invoice, Approval, HostCode, Sequence, When; public int Amount; public bool Voided; }
        readonly List<Txn> batch = new List<Txn>();
        int approvalNumber = 100, sequence, batchNumber = 1;
        Txn last;
        string lastFrame;
        string[] pending;
        bool retried;

        static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        { { "00", "PURCHASE" }, { "04", "REFUND" }, { "11", "PURCHASE CORRECTION" }, { "12", "REFUND CORRECTION" } };

        /// <summary>Answers one frame (without its EOT); null when nothing is to be sent.</summary>
        public string Handle(string frame)
        {
            string[] parts = frame.Split(FS);
            string code = parts[0];
            string[] f = parts.Skip(1).ToArray();
            Log("<- " + frame.Replace(FS, '|'));
            string reply = Answer(code, f);
            if (reply != null) Log("-> " + reply.Replace(FS, '|').TrimEnd(EOT));
            return reply;
        }

        string Answer(string code, string[] f)
        {
            switch (code)
            {
                case "44": return Frame("099", TerminalId, "P400", "F3" + (HostRelay ? "S" : "D"));
                case "97": pending = null; return Frame("098");
                case "57":
                    if (!Initialized) return Frame("052");
                    TipConfig = string.Join(",", f);
                    return Frame("099");
                case "90":
                    if (f.Length > 0 && f[0] != "") TerminalId = f[0];
                    if (f.Length > 1 && f[1] != "") Merchant = f[1];
                    Initialized = true;
                    return Frame("099", TerminalId, Merchant);
                case "00": case "04": case "11": case "12":
                    if (!Initialized) return Frame("160");
                    pending = new[] { code, Field(f, 0), Field(f, 5), Field(f, 8) };
                    if (int.Parse(pending[1]) == RetryAmount && !retried) { retried = true; return Frame("051"); }
                    if (HostRelay)
                        return Frame("000", string.Join("|", code, Merchant, TerminalId, pending[1], pending[3]));
                    return Complete(Decide(code, int.Parse(pending[1]), pending[3]));
                case "98":
                    return pending == null ? Frame("051") : Complete(Decide(pending[0], int.Parse(pending[1]), pending[3]));
                case "99":
                    // The host's answer, relayed by MiriRen: responseCode|approval.
                    if (pending == null) return null;
                    return Complete(Field(f, 0).Split('|'));
                case "65": return CloseBatch();
                case "79": return lastFrame ?? Frame("099");
                case "58":
                    return Frame("099", Field(f, 0), last == null ? "" : Receipt(last, Field(f, 0) == "C"));
                case "41": return Frame("099", "41", "A0000000031010", "", Pan + "=2912101");
                case "77":
                    string range = Field(f, 1) + "-" + Field(f, 2);
                    if (Field(f, 0) != "A" || Bins.Contains(range)) return Frame("188");
                    Bins.Add(range);
                    Log("BIN ranges: " + string.Join(",", Bins));
                    return Frame("099");
                case "85": CodeDownloads++; return Frame("099", Field(f, 0));
                case "87": ExtConfig.Add(Field(f, 0)); Log("extended configuration: " + string.Join(",", ExtConfig)); return Frame("099");
                default: return Frame("102");
            }
        }

        /// <summary>The terminal's own host decision (DHC mode): 51.00 is declined; a correction needs an open, unvoided original.</summary>
        string[] Decide(string code, int amount, string original)
        {
            // The approval here rests on the amount alone: 51.00 is always declined, and any other
            // purchase or refund is approved. Approval numbers come from a counter, so the first
            // approval is 000101 (100 incremented, padded to six digits). A real terminal gets
            // this answer from the card's host.
            if (amount == DeclineAmount) return new[] { "051", "" };
            if ((code == "11" || code == "12") && Find(code, original, amount) == null) return new[] { "481", "" };
            return new[] { "000", (++approvalNumber).ToString("000000") };
        }

        Txn Find(string code, string approval, int amount)
        {
            string originalCode = code == "11" ? "00" : "04";
            return batch.FirstOrDefault(t => t.Code == originalCode && t.Approval == approval && t.Amount == amount && !t.Voided);
        }

        string Complete(string[] host)
        {
            var t = new Txn { Code = pending[0], Amount = int.Parse(pending[1]), Invoice = pending[2], HostCode = host[0],
                Approval = host.Length > 1 ? host[1] : "", Sequence = (++sequence).ToString("0000"), When = DateTime.Now.ToString("yyMMddHHmmss") };
            bool approved = string.CompareOrdinal(t.HostCode, "010") < 0;
            if (approved)
            {
                var original = (t.Code == "11" || t.Code == "12") ? Find(t.Code, pending[3], t.Amount) : null;
                if (original != null) original.Voided = true;
                batch.Add(t);
            }
            pending = null;
            retried = false;
            last = t;
            var fields = new string[47];
            for (int i = 0; i < fields.Length; i++) fields[i] = "";
            fields[2] = t.Code; fields[5] = t.HostCode; fields[6] = approved ? "00" : "05"; fields[7] = "0";
            fields[8] = t.When; fields[9] = t.Amount.ToString();
            fields[12] = "0"; fields[13] = "0"; fields[14] = "0";
            fields[19] = Masked(); fields[21] = "VISA"; fields[22] = "1"; fields[23] = "C";
            fields[28] = t.Approval; fields[29] = t.Sequence; fields[46] = t.Invoice + t.Sequence;
            return lastFrame = Frame("099", fields.Skip(2).ToArray());
        }

        string CloseBatch()
        {
            Func<string, int> count = c => batch.Count(t => t.Code == c);
            Func<string, int> sum = c => batch.Where(t => t.Code == c).Sum(t => t.Amount);
            var fields = new string[21];
            for (int i = 0; i < fields.Length; i++) fields[i] = "";
            fields[2] = "65"; fields[3] = DateTime.Now.ToString("yyMMddHHmmss"); fields[4] = "000"; fields[5] = "0";
            fields[6] = TerminalId; fields[7] = batchNumber.ToString("000");
            // Purchases and refunds as made; the corrections apart.
            fields[8] = count("00").ToString(); fields[9] = sum("00").ToString();
            fields[10] = count("04").ToString(); fields[11] = sum("04").ToString();
            fields[12] = (count("11") + count("12")).ToString(); fields[13] = (sum("11") + sum("12")).ToString();
            fields[19] = batch.Count.ToString(); fields[20] = (sum("00") - sum("11") - sum("04") + sum("12")).ToString();
            batch.Clear();
            batchNumber++;
            return Frame("006", fields.Skip(2).ToArray());
        }

        string Receipt(Txn t, bool customer)
        {
            bool approved = string.CompareOrdinal(t.HostCode, "010") < 0;
            var lines = new List<string>
            {
                "MERCHANT " + Merchant, "TERMINAL " + TerminalId, Names[t.Code], "VISA " + Masked(),
                "AMOUNT $" + (t.Amount / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                "INVOICE " + t.Invoice, "SEQ # " + t.Sequence,
            };
            if (approved) lines.Add("AUTH # " + t.Approval);
            lines.Add(approved ? "APPROVED - THANK YOU" : "DECLINED " + t.HostCode);
            lines.Add(customer ? "CUSTOMER COPY" : "MERCHANT COPY");
            return string.Join("\r\n", lines);
        }

        static string Masked() { return new string('*', Pan.Length - 4) + Pan.Substring(Pan.Length - 4); }

        static string Field(string[] f, int i) { return i < f.Length ? f[i] : ""; }

        static string Frame(string status, params string[] fields)
        {
            return status + string.Concat(fields.Select(x => FS + x)) + EOT;
        }
    }
}
