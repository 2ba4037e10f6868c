// Stand-in for CardConnect as MiriRen's EftCardConnectUSAProcess calls it: two plain-HTTP listeners
// on 127.0.0.1.
// - The terminal service: POST /api/v2/connect|disconnect|ping|readCard|readManual and
//   /api/v3/authCard|authManual|tip. It checks the Authorization header; connect opens a session for
//   the terminal (hsn) and answers the header "X-CardConnect-SessionKey: KEY;expires=...", and the
//   other calls must carry that key. The card tapped on the terminal is the test card below; the
//   customer picks the first tip preset; an amount of 51.00 is declined.
// - The gateway: PUT /cardconnect/rest/auth|capture|void, GET /cardconnect/rest/closebatch/{merchid}
//   and /cardconnect/rest/settlestat?merchid=&batchid=, with Basic Username:Password checked. It keeps
//   the authorisations by retref (amount, captured, voided, batch) for capture, void, close batch and
//   the settlement status.
//   mono CardConnect.exe <terminal port> <gateway port> <authorization> <username> <password>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using StandIns;

namespace CardConnect
{
    class Auth
    {
        public string RetRef, MerchId, Token, AuthCode;
        public long Cents;
        public int Batch;
        public bool Captured, Voided;
    }

    class Program
    {
        const string Card = "4111111111111111";
        const string Token = "9418594164541111";   // the gateway's token for the test card
        static readonly object sync = new object();
        static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();   // hsn -> key
        static readonly Dictionary<string, Auth> auths = new Dictionary<string, Auth>();
        static readonly Dictionary<string, int> openBatch = new Dictionary<string, int>();     // merchid -> batch id
        static string authorization, basic;
        static int lastRetRef = 100000, lastBatch = 100;

        static void Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: CardConnect <terminal port> <gateway port> <authorization> <username> <password>");
                Environment.Exit(2);
            }
            authorization = args[2];
            basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[3] + ":" + args[4]));
            Listen(args[0], Terminal);
            Listen(args[1], Gateway);
            Console.WriteLine("CardConnect terminal on http://127.0.0.1:" + args[0] + "/, gateway on http://127.0.0.1:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        delegate int Handler(HttpRequestData request, string body, Dictionary<string, string> replyHeaders, out string json);

        static void Listen(string port, Handler handler)
        {
            var server = new HttpServer(int.Parse(port), null, null, request =>
            {
                var headers = new Dictionary<string, string>();
                string json;
                int status;
                lock (sync)
                {
                    try { status = handler(request, request.Body, headers, out json); }
                    catch (Exception ex) { status = 400; json = Error(ex.Message); }
                }
                return new HttpReply(json, status) { Reason = Reason(status), Headers = headers };
            });
            new Thread(server.Run) { IsBackground = true }.Start();
        }

        /// <summary>The reason phrases HttpListener sent for the statuses answered here.</summary>
        static string Reason(int status) => status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 401 ? "Unauthorized" : "Not Found";

        static string Error(string message) => new JObject { ["errorCode"] = 1, ["errorMessage"] = message }.ToString();

        static string Dollars(long cents) => (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);

        static int Terminal(HttpRequestData request, string body, Dictionary<string, string> replyHeaders, out string json)
        {
            if (request.Method != "POST" || request.Header("Authorization") != authorization)
            {
                json = Error("Invalid authorization");
                return 401;
            }
            JObject q = JObject.Parse(body);
            string hsn = (string)q["hsn"];
            string path = request.Path;
            if (path == "/api/v2/connect")
            {
                string key = Guid.NewGuid().ToString("N");
                sessions[hsn] = key;
                replyHeaders.Add("X-CardConnect-SessionKey", key + ";expires=" + DateTime.UtcNow.AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                json = "";
                return 200;
            }
            // The expiry sent with the key at connect is never compared here, so a key keeps
            // working until disconnect or the next connect for the same hsn. The real terminal
            // service stops accepting a session key once it has expired.
            if (!sessions.TryGetValue(hsn ?? "", out string session) || request.Header("X-CardConnect-SessionKey") != session)
            {
                json = Error("Invalid session key for terminal " + hsn);
                return 401;
            }
            long cents = long.Parse((string)q["amount"] ?? "0");
            switch (path)
            {
                case "/api/v2/disconnect":
                    sessions.Remove(hsn);
                    json = "";
                    return 200;
                case "/api/v2/ping":
                    json = new JObject { ["connected"] = true }.ToString();
                    return 200;
                case "/api/v3/tip":
                    {
                        long tip = (long)Math.Round(cents * (int)q["tipPercentPresets"][0] / 100m);
                        json = new JObject { ["amount"] = cents.ToString(), ["tip"] = tip.ToString(), ["total"] = (cents + tip).ToString() }.ToString();
                        return 200;
                    }
                case "/api/v2/readCard":
                case "/api/v2/readManual":
                    json = new JObject { ["token"] = Token, ["expiry"] = "1230", ["name"] = "TEST CARDHOLDER" }.ToString();
                    return 200;
                case "/api/v3/authCard":
                case "/api/v3/authManual":
                    {
                        Auth a = Authorize((string)q["merchantId"], cents, (string)q["capture"] == "true");
                        JObject reply = Reply(a, cents == 5100);
                        reply["name"] = "TEST CARDHOLDER";
                        reply["expiry"] = "1230";
                        json = reply.ToString();
                        return 200;
                    }
            }
            json = Error("Unknown path " + path);
            return 404;
        }

        static Auth Authorize(string merchId, long cents, bool capture)
        {
            if (!openBatch.ContainsKey(merchId))
                openBatch[merchId] = ++lastBatch;
            var a = new Auth { RetRef = (++lastRetRef).ToString("000000000000"), MerchId = merchId, Token = Token, Cents = cents, Batch = openBatch[merchId], Captured = capture, AuthCode = "PPS" + (lastRetRef % 1000).ToString("000") };
            if (cents != 5100)
                auths[a.RetRef] = a;
            return a;
        }

        static JObject Reply(Auth a, bool declined)
        {
            return new JObject
            {
                ["merchid"] = a.MerchId, ["retref"] = a.RetRef, ["token"] = a.Token, ["batchid"] = a.Batch.ToString(),
                ["amount"] = Dollars(a.Cents), ["respstat"] = declined ? "C" : "A", ["respcode"] = declined ? "05" : "00",
                ["resptext"] = declined ? "Wrong expiration" : "Approval", ["authcode"] = declined ? "" : a.AuthCode,
                ["respproc"] = "FNOR",
            };
        }

        static int Gateway(HttpRequestData request, string body, Dictionary<string, string> replyHeaders, out string json)
        {
            if (request.Header("Authorization") != basic)
            {
                json = Error("Unauthorized");
                return 401;
            }
            string path = request.Path;
            if (request.Method == "GET" && path.StartsWith("/cardconnect/rest/closebatch/"))
            {
                string merchId = path.Substring("/cardconnect/rest/closebatch/".Length);
                if (!openBatch.TryGetValue(merchId, out int batch))
                {
                    json = new JObject { ["merchid"] = merchId, ["respcode"] = "noBatch" }.ToString();
                    return 200;
                }
                openBatch.Remove(merchId);
                json = new JObject { ["merchid"] = merchId, ["batchid"] = batch.ToString(), ["respcode"] = "success" }.ToString();
                return 200;
            }
            if (request.Method == "GET" && path == "/cardconnect/rest/settlestat")
            {
                string merchId = request.QueryValue("merchid");
                int batch = int.Parse(request.QueryValue("batchid") ?? "0");
                // Every captured, unvoided authorisation of the batch is reported here as settled
                // ("Y") at once, even while the batch is still open. The real gateway reports
                // settlement only after the processor has settled the closed batch.
                var settled = auths.Values.Where(a => a.MerchId == merchId && a.Batch == batch && a.Captured && !a.Voided).ToList();
                var txns = new JArray(settled.Select(a => new JObject { ["setlamount"] = Dollars(a.Cents), ["setlstat"] = "Y", ["salesdoc"] = a.RetRef, ["retref"] = a.RetRef }));
                json = new JArray(new JObject
                {
                    ["merchid"] = merchId, ["batchid"] = batch.ToString(), ["hostbatch"] = batch.ToString(), ["hoststat"] = "GB", ["respproc"] = "FNOR",
                    ["chargetotal"] = Dollars(settled.Where(a => a.Cents > 0).Sum(a => a.Cents)),
                    ["refundtotal"] = Dollars(-settled.Where(a => a.Cents < 0).Sum(a => a.Cents)),
                    ["txns"] = txns,
                }).ToString();
                return 200;
            }
            if (request.Method != "PUT")
            {
                json = Error("Unknown path " + path);
                return 404;
            }
            JObject q = JObject.Parse(body);
            string merchid = (string)q["merchid"];
            switch (path)
            {
                case "/cardconnect/rest/auth":
                    {
                        // Only the gateway token of the test card is accepted as the account here.
                        // Any other account is answered as an invalid card, including the raw test
                        // card number. The real gateway authorizes other cards and also takes a
                        // card number in this field.
                        if ((string)q["account"] != Token)
                        {
                            json = new JObject { ["respstat"] = "C", ["respcode"] = "21", ["resptext"] = "Invalid card", ["retref"] = "" }.ToString();
                            return 200;
                        }
                        long cents = (long)Math.Round(decimal.Parse((string)q["amount"], CultureInfo.InvariantCulture));
                        json = Reply(Authorize(merchid, cents, true), false).ToString();
                        return 200;
                    }
                case "/cardconnect/rest/capture":
                case "/cardconnect/rest/void":
                    {
                        if (!auths.TryGetValue((string)q["retref"] ?? "", out Auth a) || a.MerchId != merchid || a.Voided || !openBatch.TryGetValue(merchid, out int batch) || batch != a.Batch)
                        {
                            json = new JObject { ["merchid"] = merchid, ["retref"] = (string)q["retref"], ["respstat"] = "C", ["respcode"] = "29", ["resptext"] = "Txn not found" }.ToString();
                            return 200;
                        }
                        if (path.EndsWith("capture"))
                        {
                            a.Cents = long.Parse((string)q["amount"]);
                            a.Captured = true;
                        }
                        else
                            a.Voided = true;
                        json = Reply(a, false).ToString();
                        return 200;
                    }
            }
            json = Error("Unknown path " + path);
            return 404;
        }
    }
}
