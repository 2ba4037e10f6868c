// Stand-in for the Heartland SIP card terminal (the E285 that MiriRen reaches through the HeartSIP
// library, stubs/HeartSIP): mono SipTerminal.exe <port>
// It listens on 127.0.0.1:<port> and reads XML messages <SIP>…<Request>X</Request>…</SIP>, each up to
// its </SIP>, and answers each with <SIP><Response>X</Response><Result>…</Result>…</SIP>. It approves
// Sale, Refund and CreditAuth with a running transaction id and approval code and echoes the amount;
// a total of 5100 (51.00) is declined. Its journal lets Void and CreditAuthComplete find the
// transaction by id; EOD answers in several messages (MultipleMessage 1, then 0) with the totals of the
// open batch and opens a new one. LaneOpen, LaneClose, Reset and CardVerify get their own answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SipTerminal
{
    class Entry
    {
        public string Type;
        public long Amount;
        public bool Voided;
    }

    static class Program
    {
        const string DeclineAmount = "5100";

        static readonly Dictionary<int, Entry> journal = new Dictionary<int, Entry>();
        static int transactionId = 5000, batchId = 1;
        static bool laneOpen;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SipTerminal.exe <port>");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SIP terminal listening on 127.0.0.1:" + args[0] + " (total " + DeclineAmount + " is declined)");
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
                    var pending = new StringBuilder();
                    var buffer = new byte[4096];
                    int n;
                    while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        int end;
                        while ((end = pending.ToString().IndexOf("</SIP>", StringComparison.Ordinal)) >= 0)
                        {
                            string message = pending.ToString(0, end + 6);
                            pending.Remove(0, end + 6);
                            Console.WriteLine("request: " + message.Trim());
                            List<XElement> replies;
                            lock (journal)
                                replies = Answer(XElement.Parse(message.Substring(message.IndexOf('<'))));
                            foreach (XElement reply in replies)
                            {
                                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
                                s.Write(bytes, 0, bytes.Length);
                                Console.WriteLine("reply: " + reply.ToString(SaveOptions.DisableFormatting));
                            }
                        }
                    }
                }
                catch (Exception e) { Console.WriteLine("connection ended: " + e.Message); }
            }
        }

        /// <summary>The terminal's answers to one request, computed from it and the journal.</summary>
        static List<XElement> Answer(XElement request)
        {
            string type = (string)request.Element("Request") ?? "";
            string total = (string)request.Element("TotalAmount") ?? "";
            int id;
            int.TryParse((string)request.Element("TransactionId"), out id);
            Entry original;
            journal.TryGetValue(id, out original);
            switch (type)
            {
                case "LaneOpen":
                case "LaneClose":
                    laneOpen = type == "LaneOpen";
                    return One(Reply(type, 0, "SUCCESS"));
                case "Reset":
                    return One(Reply(type, 0, "SUCCESS"));
                case "CardVerify":
                    if (!laneOpen)
                        return One(Reply(type, 2, "LANE CLOSED"));
                    return One(Card(Reply(type, 0, "SUCCESS", "00", "CARD OK"), ++transactionId));
                case "Sale":
                case "Refund":
                case "CreditAuth":
                    if (!laneOpen)
                        return One(Reply(type, 2, "LANE CLOSED"));
                    if (total == DeclineAmount)
                        return One(Card(Reply(type, 1, "DECLINED", "51", "DECLINED"), ++transactionId));
                    return One(Approve(type, long.Parse(total)));
                case "Void":
                case "CreditAuthComplete":
                    if (!laneOpen)
                        return One(Reply(type, 2, "LANE CLOSED"));
                    if (original == null || original.Voided || (type == "CreditAuthComplete" && original.Type != "CreditAuth"))
                        return One(Reply(type, 1, "TRANSACTION NOT FOUND", "25", "NO SUCH TRANSACTION"));
                    original.Voided = true; // a completion takes the place of its authorization
                    return One(Approve(type, type == "Void" ? original.Amount : long.Parse(total)));
                case "EOD":
                    return EndOfDay();
                default:
                    return One(Reply(type, 1, "UNKNOWN REQUEST"));
            }
        }

        static XElement Approve(string type, long amount)
        {
            int tx = ++transactionId;
            if (type != "Void")
                journal[tx] = new Entry { Type = type == "CreditAuthComplete" ? "Sale" : type, Amount = amount };
            XElement reply = Card(Reply(type, 0, "SUCCESS", "00", "APPROVAL"), tx);
            // Approval and reference numbers come from the stub's own counter, so transaction 5001
            // gets approval H05001 and reference 000000005001. A real terminal passes on the codes
            // its host returns. Tip and signature line are always reported as 0 here.
            reply.Add(new XElement("ApprovalCode", "H" + tx.ToString("00000")), new XElement("ReferenceNumber", tx.ToString("000000000000")),
                new XElement("AuthorizedAmount", amount), new XElement("TipAmount", 0), new XElement("SignatureLine", 0));
            return reply;
        }

        /// <summary>The card part of an answer: time, brand, masked number, transaction id.</summary>
        static XElement Card(XElement reply, int tx)
        {
            // Every answer reports the same fixed card: VISA, a number ending 1111, read by chip,
            // whatever is presented. A real terminal reports the brand, masked number and entry
            // mode of the card it actually read.
            reply.Add(new XElement("TransactionId", tx), new XElement("TransactionTime", DateTime.Now.ToString("MMddyyHHmmss")),
                new XElement("CardType", "VISA"), new XElement("MaskedPAN", "************1111"), new XElement("CardAcquisition", "CHIP"));
            return reply;
        }

        static List<XElement> EndOfDay()
        {
            var open = journal.Values.Where(e => !e.Voided).ToList();
            Func<string, List<Entry>> of = t => open.Where(e => e.Type == t).ToList();
            long net = of("Sale").Sum(e => e.Amount) - of("Refund").Sum(e => e.Amount);
            var header = Reply("EOD", 0, "SUCCESS", "00", "BATCH CLOSED");
            // The merchant name, site id and device id are fixed strings here. A real terminal
            // reports the identity it was set up with.
            header.Add(new XElement("MultipleMessage", 1), new XElement("MerchantName", "TEST MERCHANT"), new XElement("SiteId", "0001"),
                new XElement("DeviceId", "E285TEST"), new XElement("BatchId", batchId), new XElement("BatchSeqNbr", batchId),
                new XElement("BatchStatus", "CLOSED"), new XElement("CloseUtcDT", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss")),
                new XElement("CloseTxnId", transactionId), new XElement("BatchTxnCnt", open.Count), new XElement("BatchTxnAmt", net));
            var summary = Reply("EOD", 0, "SUCCESS", "00", "BATCH CLOSED");
            summary.Add(new XElement("MultipleMessage", 1), new XElement("BatchNumber", batchId));
            foreach (string t in new[] { "Sale", "Refund", "CreditAuth" })
                summary.Add(new XElement("TransactionSummaryRecord", new XElement("TransactionSummary", t.ToUpper()),
                    new XElement("Count", of(t).Count), new XElement("TotalAmount", of(t).Sum(e => e.Amount))));
            journal.Clear();
            batchId++;
            return new List<XElement> { header, summary, Reply("EOD", 0, "SUCCESS") };
        }

        static XElement Reply(string type, int result, string resultText, string responseCode = null, string responseText = null)
        {
            var reply = new XElement("SIP", new XElement("Version", "1.0"), new XElement("ECRId", "1"), new XElement("Response", type),
                new XElement("Result", result), new XElement("ResultText", resultText));
            if (responseCode != null)
                reply.Add(new XElement("ResponseCode", responseCode), new XElement("ResponseText", responseText));
            return reply;
        }

        static List<XElement> One(XElement reply) => new List<XElement> { reply };
    }
}
