// Stand-in for the PayFacto (Canada) gateway and the terminal behind it, which MiriRen's
// EftPayFactoCANProcess posts to: HTTPS on 127.0.0.1 (address it as localhost), POST
// /v1/purchase|preAuthorization|refund|void|closeBatch|recover with the form
// auth-api-key=KEY&payload=base64("Field=value&..."). It checks the key, decodes the payload and
// keeps the open batch in memory (transactions by number, pre-authorisations, voided flags, batch
// number); it answers the JSON the processor parses (ReturnCode, Amount, TransactionNumber, ...).
// The card presented at the terminal is the test card below; an amount of 51.00 is declined (51).
//   mono PayFacto.exe <port> <server .pfx (password "test")> <api key>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using StandIns;

namespace PayFacto
{
    class Txn
    {
        public string Number, Kind, Invoice;
        public int Amount;
        public bool Voided;
    }

    class Program
    {
        const string Card = "4510000000001234";
        static readonly List<Txn> batch = new List<Txn>();
        static int batchNumber = 1, lastNumber, sequence;
        static string apiKey;

        static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: PayFacto <port> <pfx> <api key>");
                Environment.Exit(2);
            }
            apiKey = args[2];
            var server = new HttpServer(int.Parse(args[0]), args[1], "test", r =>
            {
                int status = Answer(r.Method, r.Target, r.Body, out string json);
                return new HttpReply(json, status);
            }) { AnswerExceptions = false };
            Console.WriteLine("PayFacto listening on https://localhost:" + args[0] + "/");
            server.Run();
        }

        /// <summary>"a=1&b=2" split at each '&', then at the first '=' (values stay as sent; the payload is URL-decoded where it is read).</summary>
        static Dictionary<string, string> Form(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) d[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
            return d;
        }

        static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string v) ? v : "";

        static int Answer(string method, string path, string body, out string json)
        {
            var form = Form(body);
            if (method != "POST" || !path.StartsWith("/v1/"))
            {
                json = Json("ReturnCode", "99", "ErrorDescription", "UNKNOWN OPERATION");
                return 404;
            }
            if (Get(form, "auth-api-key") != apiKey)
            {
                json = Json("ReturnCode", "98", "ErrorDescription", "INVALID API KEY");
                return 401;
            }
            Dictionary<string, string> p;
            try
            {
                p = Form(Encoding.UTF8.GetString(Convert.FromBase64String(System.Net.WebUtility.UrlDecode(Get(form, "payload")))));
            }
            catch (FormatException)
            {
                json = Json("ReturnCode", "97", "ErrorDescription", "INVALID PAYLOAD");
                return 400;
            }
            if (Get(p, "CompanyNumber") == "" || Get(p, "MerchantNumber") == "")
            {
                json = Json("ReturnCode", "96", "ErrorDescription", "UNKNOWN MERCHANT");
                return 200;
            }
            json = Operation(path.Substring(4), p);
            return 200;
        }

        static string Operation(string operation, Dictionary<string, string> p)
        {
            int.TryParse(Get(p, "Amount"), out int amount);
            switch (operation)
            {
                case "purchase":
                case "preAuthorization":
                case "refund":
                    {
                        var t = new Txn { Number = (++lastNumber).ToString("000000000000"), Kind = operation, Invoice = Get(p, "InvoiceNumber"), Amount = amount };
                        if (amount == 5100)
                            return Receipt(t, p, "51", "DECLINED");
                        batch.Add(t);
                        return Receipt(t, p, "00", null);
                    }
                case "void":
                    {
                        Txn t = batch.FirstOrDefault(x => x.Number == Get(p, "OriginalTransactionNumber") && x.Invoice == Get(p, "OriginalInvoiceNumber"));
                        if (t == null || t.Voided)
                            return Json("ReturnCode", "12", "ErrorDescription", t == null ? "TRANSACTION NOT FOUND" : "ALREADY VOIDED");
                        t.Voided = true;
                        var v = new Txn { Number = (++lastNumber).ToString("000000000000"), Kind = "void", Invoice = t.Invoice, Amount = t.Amount };
                        return Receipt(v, p, "00", null);
                    }
                case "closeBatch":
                    {
                        if (Get(p, "BatchNumber") != batchNumber.ToString("0000"))
                            return Json("OperationStatus", "01", "ErrorDescription", "BATCH " + Get(p, "BatchNumber") + " IS NOT OPEN");
                        int total = batch.Where(x => !x.Voided && x.Kind == "purchase").Sum(x => x.Amount) - batch.Where(x => !x.Voided && x.Kind == "refund").Sum(x => x.Amount);
                        string closed = batchNumber.ToString("0000");
                        batch.Clear();
                        batchNumber++;
                        return Json("OperationStatus", "00", "BatchNumber", closed, "TotalAmount", total.ToString());
                    }
                case "recover":
                    {
                        Txn t = batch.LastOrDefault();
                        if (t == null)
                            return Json("ReturnCode", "12", "ErrorDescription", "NOTHING TO RECOVER");
                        return Receipt(t, p, "00", null);
                    }
                default:
                    return Json("ReturnCode", "99", "ErrorDescription", "UNKNOWN OPERATION");
            }
        }

        static string Receipt(Txn t, Dictionary<string, string> p, string code, string error)
        {
            DateTime now = DateTime.Now;
            bool english = Get(p, "LanguageCode") == "E";
            string trxCode = t.Kind == "refund" ? "03" : t.Kind == "void" ? "04" : t.Kind == "preAuthorization" ? "02" : "01";
            // In this stub TipAmount is always 0 and the card is always the one test card, while a
            // real PayFacto terminal reports the tip and the card of the sale.
            var fields = new List<string>
            {
                "ReturnCode", code, "TransactionNumber", t.Number, "Amount", t.Amount.ToString(), "TipAmount", "0",
                "CardNumber", new string('*', 12) + Card.Substring(12), "CardType", "V", "TrxMethod", "C", "TrxCode", trxCode,
                "InvoiceNumber", t.Invoice, "BatchNumber", batchNumber.ToString("0000"), "BankTerminalNumber", Get(p, "MerchantTerminalNumber"),
                "SequenceNumber", (++sequence).ToString("000"), "TrxDate", now.ToString("MMddyyyy"), "TrxTime", now.ToString("HHmmss"),
                "LanguageCode", Get(p, "LanguageCode"), "TrxType", "C",
            };
            if (code == "00")
                fields.AddRange(new[] { "AuthorizationNumber", "A" + t.Number.Substring(7), "ReceiptDisp", english ? "APPROVED - THANK YOU" : "APPROUVÉE - MERCI" });
            else
                fields.AddRange(new[] { "ErrorDescription", error, "ReceiptDisp", english ? "NOT APPROVED" : "REFUSÉE" });
            return Json(fields.ToArray());
        }

        static string Json(params string[] kv)
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i + 1 < kv.Length; i += 2)
                sb.Append(i == 0 ? "" : ",").Append('"').Append(kv[i]).Append("\":\"").Append(kv[i + 1].Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
            return sb.Append('}').ToString();
        }
    }
}
