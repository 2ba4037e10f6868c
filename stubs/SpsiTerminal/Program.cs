// Stand-in for the SPSI card terminal on TCP that MiriRen drives for Elavon, Global Payments CA and
// Chase (EftElavonCANProcess) and for Moneris model 8, DXprod_8000_series (EftMonerisCANProcess):
//   mono SpsiTerminal.exe elavon <port>      or      mono SpsiTerminal.exe moneris <port>
// It listens on 127.0.0.1:<port>, reads one request "code<FS>tag+value…" per connection, sends the
// whole reply "status<FS>tag+value…" in one burst followed by a 0x11 heartbeat, waits for the client's
// "990" and closes. It approves with a running reference and approval number and echoes the amount; an
// amount of 5100 (51.00) is declined. It keeps the open batch: a void (Elavon 05 with the reference in
// field 011) or a correction (Moneris 05/06 with the amount) finds its transaction there, a reprint
// returns the last one, and a close batch reports the totals of what was sent, then opens a new batch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SpsiTerminal
{
    class Record
    {
        public string Code;      // the request code that made it: 00 sale, 03 refund, 05/06 void or correction (of a refund)
        public long Amount;
        public int Reference;
        public string Approval;
        public bool Voided;
    }

    static class Program
    {
        const char FS = (char)28;
        const string DeclineAmount = "5100";

        static bool moneris;
        static int sequence = 1000, batchNumber = 1;
        static readonly List<Record> batch = new List<Record>();
        static Record last;

        static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "elavon" && args[0] != "moneris"))
            {
                Console.Error.WriteLine("usage: SpsiTerminal.exe elavon|moneris <port>");
                return 2;
            }
            moneris = args[0] == "moneris";
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            Console.WriteLine("SPSI terminal (" + args[0] + ") listening on 127.0.0.1:" + args[1] + " (amount " + DeclineAmount + " is declined)");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream s = client.GetStream();
                    s.ReadTimeout = 5000;
                    var buffer = new byte[4096];
                    int n = s.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        return; // the open-port test: connect and close
                    string request = Encoding.ASCII.GetString(buffer, 0, n);
                    Console.WriteLine("request: " + request.Replace(FS, '|'));
                    string reply;
                    lock (batch)
                        reply = Reply(request);
                    // The reply, then a heartbeat while it waits for the 990: the client keeps what
                    // comes before a heartbeat in a read and drops what follows it.
                    byte[] bytes = Encoding.ASCII.GetBytes(reply + (char)0x11);
                    s.Write(bytes, 0, bytes.Length);
                    Console.WriteLine("reply: " + reply.Replace(FS, '|'));
                    try
                    {
                        n = s.Read(buffer, 0, buffer.Length);
                        Console.WriteLine(n > 0 ? "ack: " + Encoding.ASCII.GetString(buffer, 0, n) : "no ack");
                    }
                    catch (Exception) { Console.WriteLine("no ack"); }
                }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        /// <summary>The reply to one request, computed from it and the open batch.</summary>
        static string Reply(string request)
        {
            string[] parts = request.Split(FS);
            string code = parts[0];
            var f = parts.Skip(1).Where(p => p.Length >= 3).ToDictionary(p => p.Substring(0, 3), p => p.Substring(3));
            string amount = f.ContainsKey("001") ? f["001"] : "";

            if (code == "00" || code == "03")
            {
                if (amount == DeclineAmount)
                    return Fields("10", Tx(code, long.Parse(amount), ++sequence, ""), "401", "51", "402", "DECLINED");
                return Approve(new Record { Code = code, Amount = long.Parse(amount) });
            }
            if (code == "05" || code == "06")
            {
                // Elavon voids by reference (011); Moneris corrects a purchase (05) or refund (06) by amount.
                Record original = f.ContainsKey("011")
                    ? batch.FirstOrDefault(r => r.Reference.ToString() == f["011"] && (r.Code == "00" || r.Code == "03"))
                    : batch.LastOrDefault(r => r.Code == (code == "05" ? "00" : "03") && r.Amount.ToString() == amount && !r.Voided);
                if (original == null)
                    return Fields("17", "401", "17", "402", "RECORD NOT FOUND");
                if (original.Voided)
                    return Fields("18", "401", "18", "402", "ALREADY VOIDED");
                original.Voided = true;
                return Approve(new Record { Code = code, Amount = original.Amount });
            }
            if ((!moneris && code == "21") || (moneris && code == "20"))
                return CloseBatch();
            if ((!moneris && code == "22") || (moneris && code == "91"))
            {
                if (last == null)
                    return Fields("17", "401", "17", "402", "RECORD NOT FOUND");
                return Fields("00", Tx(last.Code, last.Amount, last.Reference, last.Approval));
            }
            return Fields("10", "401", "12", "402", "INVALID REQUEST");
        }

        static string Approve(Record r)
        {
            r.Reference = ++sequence;
            r.Approval = "A" + r.Reference.ToString("00000");
            batch.Add(r);
            last = r;
            return Fields("00", Tx(r.Code, r.Amount, r.Reference, r.Approval));
        }

        /// <summary>The fields of one card transaction, in the tag numbers of the terminal's family.</summary>
        static string[] Tx(string code, long amount, int reference, string approval)
        {
            string now = DateTime.Now.ToString("yyMMdd"), time = DateTime.Now.ToString("HHmmss");
            var t = new List<string> { "100", code, "102", now, "103", time, "104", amount.ToString(), "109", amount.ToString() };
            if (moneris)
                t.AddRange(new[] { "111", reference.ToString(), "112", reference.ToString(), "301", "VISA", "302", "************1111", "304", "0", "305", "C", "601", "T0000001" });
            else
                t.AddRange(new[] { "112", reference.ToString(), "113", reference.ToString(), "300", "1", "302", "************1111", "500", batchNumber.ToString(), "601", "T0000001", "602", "M000000001" });
            if (approval != "")
                t.AddRange(moneris ? new[] { "400", approval, "401", "027", "403", "00" } : new[] { "400", approval, "401", "00" });
            return t.ToArray();
        }

        static string CloseBatch()
        {
            // Moneris counts every purchase and refund and subtracts the corrections; Elavon counts
            // what was not voided beside the voids. Elavon reads the batch's status from field 101.
            var sales = batch.Where(r => r.Code == "00" && (moneris || !r.Voided)).ToList();
            var refunds = batch.Where(r => r.Code == "03" && (moneris || !r.Voided)).ToList();
            var voids = batch.Where(r => r.Code == "05" || r.Code == "06").ToList();
            long total = batch.Where(r => (r.Code == "00" || r.Code == "03") && !r.Voided).Sum(r => r.Code == "00" ? r.Amount : -r.Amount);
            string now = DateTime.Now.ToString("yyMMdd"), time = DateTime.Now.ToString("HHmmss");
            // Moneris reads its batch report by position: a 3-digit status, then type, date, host code,
            // language, terminal, batch, purchases, refunds, corrections (count, amount), five unused
            // places, the total count and amount, each field closed by FS.
            string reply = moneris
                ? string.Join(FS.ToString(), "099", "20", now, "027", "0", "T0000001", batchNumber, sales.Count, sales.Sum(r => r.Amount), refunds.Count,
                    refunds.Sum(r => r.Amount), voids.Count, voids.Sum(r => r.Amount), "", "", "", "", "", sales.Count + refunds.Count, total, "")
                : Fields("00", "100", "21", "101", "00", "102", now, "103", time, "500", batchNumber.ToString(), "502", total.ToString(), "503", (sales.Count + refunds.Count).ToString(),
                    "504", sales.Sum(r => r.Amount).ToString(), "505", sales.Count.ToString(), "506", refunds.Sum(r => r.Amount).ToString(), "507", refunds.Count.ToString(),
                    "508", voids.Sum(r => r.Amount).ToString(), "509", voids.Count.ToString(), "601", "T0000001", "602", "M000000001") + FS;
            batch.Clear();
            batchNumber++;
            return reply;
        }

        /// <summary>status, then FS + 3-digit tag + value for each pair.</summary>
        static string Fields(string status, params string[] pairs)
        {
            var sb = new StringBuilder(status);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                sb.Append(FS).Append(pairs[i]).Append(pairs[i + 1]);
            return sb.ToString();
        }

        static string Fields(string status, string[] tx, params string[] more)
        {
            return Fields(status, tx.Concat(more).ToArray());
        }
    }
}
