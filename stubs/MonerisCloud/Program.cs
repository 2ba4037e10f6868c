// Stand-in for the Moneris Cloud terminal service that MiriRen's EftMonerisCloudCANProcess talks to:
// HTTPS on 127.0.0.1 (address it as localhost), POST /Terminal/ with {storeId, apiToken, terminalId,
// txnType, request}. A transaction is answered with a receipt.ReceiptUrl (GET /receipt/N) that gives the
// result on the second poll; getReceipt is answered at once with the last transaction's receipt text.
//   mono MonerisCloud.exe <port> <server.pfx> <pfx password> <storeId> <apiToken> <terminalId>
// A wrong storeId/apiToken is refused (ErrorCode 902), an unknown or unpaired terminal too (903);
// 51.00 is declined (ResponseCode 051); a purchase correction needs the open, unvoided original.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;

namespace MonerisCloud
{
    static class Program
    {
        class Txn { public string Name, ReceiptId, TransId, Date, Time; public int Cents; public bool Approved, Voided; }

        static string storeId, apiToken;
        static readonly HashSet<string> paired = new HashSet<string>();
        static readonly List<Txn> batch = new List<Txn>();
        static readonly Dictionary<int, JObject> results = new Dictionary<int, JObject>();
        static readonly Dictionary<int, int> polls = new Dictionary<int, int>();
        static Txn last;
        static int nextTransId = 660000, nextResult, batchNumber = 1;
        static string tipSettings = "";
        static int port;

        static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.Error.WriteLine("usage: MonerisCloud.exe <port> <server.pfx> <pfx password> <storeId> <apiToken> <terminalId>");
                return 2;
            }
            storeId = args[3]; apiToken = args[4]; paired.Add(args[5]);
            var server = new HttpServer(int.Parse(args[0]), args[1], args[2], r => new HttpReply(Answer(r.Method, r.Target, Encoding.ASCII.GetString(r.RawBody)))) { AnswerExceptions = false };
            port = server.Port;
            Console.WriteLine("Moneris Cloud listening on https://localhost:" + port + "/Terminal/");
            server.Run();
            return 0;
        }

        static string Answer(string method, string path, string body)
        {
            Console.WriteLine(method + " " + path + " " + body.Replace("\n", ""));
            if (method == "GET" && path.StartsWith("/receipt/"))
            {
                int id = int.Parse(path.Substring(9));
                // The first poll finds the terminal still busy; the next ones get the result.
                polls[id] = polls.TryGetValue(id, out int n) ? n + 1 : 1;
                return Envelope(n == 0 || !results.ContainsKey(id) ? new JObject { ["Completed"] = "false" } : results[id]);
            }
            var q = JObject.Parse(body);
            var r = (JObject)q["request"] ?? new JObject();
            if ((string)q["storeId"] != storeId || (string)q["apiToken"] != apiToken) return Envelope(Refused("902"));
            string terminal = (string)q["terminalId"];
            string type = (string)q["txnType"];
            if (type == "pair")
            {
                if (string.IsNullOrEmpty((string)r["pairingToken"])) return Envelope(Refused("902"));
                paired.Add(terminal);
                return Later("Pair", new JObject { ["Completed"] = "true", ["Error"] = "false", ["TerminalId"] = terminal });
            }
            if (!paired.Contains(terminal)) return Envelope(Refused("903"));
            switch (type)
            {
                case "purchase": case "refund": case "purchaseCorrection":
                    return Later(type, Financial(type, terminal, r));
                case "getReceipt":
                    return Envelope(new JObject { ["Completed"] = "true", ["Error"] = "false", ["Receipt"] = last == null ? "" : ReceiptText(last, terminal, (string)r["receiptType"] == "C") });
                case "batchClose":
                    return Later("BatchClose", CloseBatch(terminal));
                case "unpair":
                    paired.Remove(terminal);
                    return Later("Unpair", new JObject { ["Completed"] = "true", ["Error"] = "false", ["TerminalId"] = terminal });
                case "setTip":
                    tipSettings = r.ToString(Formatting.None);
                    Console.WriteLine("tip settings: " + tipSettings);
                    return Later("SetTip", new JObject { ["Completed"] = "true", ["Error"] = "false" });
                case "initialization": case "getBinRanges":
                    return Later(type, new JObject { ["Completed"] = "true", ["Error"] = "false", ["TerminalId"] = terminal });
                default:
                    return Envelope(Refused("901"));
            }
        }

        static JObject Financial(string type, string terminal, JObject r)
        {
            int cents = (int)Math.Round(decimal.Parse((string)r["amount"], CultureInfo.InvariantCulture) * 100);
            var now = DateTime.Now;
            var t = new Txn { Name = type, Cents = cents, TransId = (++nextTransId).ToString(), Date = now.ToString("yy-MM-dd"), Time = now.ToString("HH:mm:ss") };
            t.ReceiptId = (string)r["orderId"];
            if (type == "purchaseCorrection")
            {
                var original = batch.FirstOrDefault(o => o.Name == "purchase" && o.ReceiptId == t.ReceiptId && o.TransId == (string)r["txnNumber"] && o.Cents == cents && !o.Voided);
                if (original == null) return Refused("902");
                original.Voided = true;
                t.Approved = true;
            }
            else t.Approved = cents != 5100;
            if (t.Approved) batch.Add(t);
            last = t;
            // The card number and brand in this reply are fixed values. A real terminal reports
            // the card that was actually used.
            return new JObject
            {
                ["Completed"] = "true", ["Error"] = "false", ["ResponseCode"] = t.Approved ? "027" : "051",
                ["ReceiptId"] = t.ReceiptId, ["TransId"] = t.TransId, ["TransDate"] = t.Date, ["TransTime"] = t.Time,
                ["TerminalId"] = terminal, ["BatchNumber"] = batchNumber.ToString("000"),
                ["Amount"] = (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture), ["Pan"] = "************4242", ["CardName"] = "VISA",
            };
        }

        static JObject CloseBatch(string terminal)
        {
            Func<string, IEnumerable<Txn>> of = n => batch.Where(t => t.Name == n);
            Func<IEnumerable<Txn>, string> total = ts => (ts.Sum(t => t.Cents) / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            var reply = new JObject
            {
                ["Completed"] = "true", ["Error"] = "false", ["TerminalId"] = terminal, ["BatchNumber"] = batchNumber.ToString("000"),
                ["TransDate"] = DateTime.Now.ToString("yy-MM-dd"), ["TransTime"] = DateTime.Now.ToString("HH:mm:ss"),
                ["DevicePurchaseCount"] = of("purchase").Count().ToString(), ["DevicePurchaseTotal"] = total(of("purchase")),
                ["DeviceRefundCount"] = of("refund").Count().ToString(), ["DeviceRefundTotal"] = total(of("refund")),
                ["DevicePaymentCorrectionCount"] = of("purchaseCorrection").Count().ToString(), ["DevicePaymentCorrectionTotal"] = total(of("purchaseCorrection")),
            };
            batch.Clear();
            batchNumber++;
            return reply;
        }

        static string ReceiptText(Txn t, string terminal, bool customer)
        {
            var lines = new List<string>
            {
                "TERMINAL " + terminal, t.Name.ToUpperInvariant(), "VISA ************4242",
                "AMOUNT $" + (t.Cents / 100m).ToString("0.00", CultureInfo.InvariantCulture), "RECEIPT " + t.ReceiptId, "TRANS " + t.TransId,
                t.Approved ? "APPROVED - THANK YOU" : "DECLINED", customer ? "CUSTOMER COPY" : "MERCHANT COPY",
            };
            return string.Join("\r\n", lines);
        }

        static JObject Refused(string code) => new JObject { ["Completed"] = "false", ["Error"] = "true", ["ErrorCode"] = code };

        /// <summary>The answer of a transaction: the URL where its result will be.</summary>
        static string Later(string name, JObject result)
        {
            result["TxnName"] = name;
            results[++nextResult] = result;
            return Envelope(new JObject { ["ReceiptUrl"] = "https://localhost:" + port + "/receipt/" + nextResult });
        }

        static string Envelope(JObject receipt) => new JObject { ["receipt"] = receipt }.ToString(Formatting.None);
    }
}
