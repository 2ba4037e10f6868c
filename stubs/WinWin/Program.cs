// Stand-in for the WinWin loyalty REST service that MiriRen (002, acquirers 2998 and 1999) calls:
// HTTPS on 127.0.0.1 (addressed as localhost), one request per connection, the api-token header
// checked (401 otherwise).
//   mono WinWin.exe <port> <localhost.pfx> <pfx password> <api-token> <seed>…
//     merchant: M:<merchantId>
//     member:   P:<id>:<merchantId>:<number>:<telephone>:<email>:<firstName>:<lastName>:<language>:<points>
//     coupon:   K:<id>:<memberId>:<code>:<rebateType 0 % / 1 $ / 2 fixed price>:<value>:<promotion text>
// GET /api/merchants/{id}; GET /api/members?merchantId=&number=|telephone=|email=;
// GET /api/members/{id}/availablecoupons (the unused ones); POST /api/transactions/member?…&amount=
// (a point a dollar); POST /api/transactions/transaction {…, coupons:[{id}], transactionProducts:
// [{price, qty}]} (a point a dollar of Σ price×qty, the coupons marked used). Errors: {"error": …}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WinWin
{
    static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly object Gate = new object();
        static readonly HashSet<string> Merchants = new HashSet<string>();
        static readonly List<JObject> Members = new List<JObject>();
        static readonly List<JObject> Coupons = new List<JObject>();
        static readonly List<JObject> Transactions = new List<JObject>();
        static string token;

        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: WinWin.exe <port> <localhost.pfx> <password> <api-token> [M:…|P:…|K:…]…");
                return 2;
            }
            token = args[3];
            foreach (string[] s in args.Skip(4).Select(a => a.Split(':')))
            {
                if (s[0] == "M")
                    Merchants.Add(s[1]);
                else if (s[0] == "P")
                    Members.Add(new JObject { ["id"] = int.Parse(s[1]), ["merchantId"] = int.Parse(s[2]), ["number"] = s[3], ["telephone"] = s[4], ["email"] = s[5],
                        ["firstName"] = s[6], ["lastName"] = s[7], ["language"] = s[8], ["point"] = double.Parse(s[9], Inv) });
                else
                    Coupons.Add(new JObject { ["id"] = int.Parse(s[1]), ["memberId"] = int.Parse(s[2]), ["code"] = s[3], ["rebateType"] = int.Parse(s[4]),
                        ["value"] = double.Parse(s[5], Inv), ["promotionText"] = new JObject { ["rebate"] = s[6] }, ["used"] = false });
            }
            var certificate = new X509Certificate2(args[1], args[2]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("WinWin stand-in on https://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, certificate)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One HTTP/1.1 request over TLS, answered with Connection: close.</summary>
        static void Serve(TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream(), false))
                {
                    ssl.ReadTimeout = 10000;
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    var head = new List<byte>();
                    while (!(head.Count >= 4 && head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
                    {
                        int b = ssl.ReadByte();
                        if (b < 0) return;
                        head.Add((byte)b);
                    }
                    string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] first = lines[0].Split(' ');
                    var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim().ToLowerInvariant(), h => h[1].Trim());
                    if (headers.TryGetValue("expect", out string expect) && expect.StartsWith("100"))
                        Send(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    var body = new byte[headers.TryGetValue("content-length", out string length) ? int.Parse(length) : 0];
                    for (int read = 0, n; read < body.Length; read += n)
                        if ((n = ssl.Read(body, read, body.Length - read)) <= 0) break;
                    string text = Encoding.UTF8.GetString(body);
                    Console.WriteLine("<- " + first[0] + " " + first[1] + " " + text);
                    int status;
                    JToken answer;
                    lock (Gate)
                        answer = Answer(first[0], new Uri("https://localhost" + first[1]), headers, text, out status);
                    string json = answer.ToString(Newtonsoft.Json.Formatting.None);
                    Console.WriteLine("-> " + status + " " + json);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    Send(ssl, "HTTP/1.1 " + status + " " + (status < 300 ? "OK" : "Error") + "\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(bytes);
                    ssl.Flush();
                }
            }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }

        static void Send(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        static JObject Error(out int status, int code, string message)
        {
            status = code;
            return new JObject { ["error"] = message };
        }

        static JToken Answer(string method, Uri uri, Dictionary<string, string> headers, string body, out int status)
        {
            status = 200;
            if (!headers.TryGetValue("api-token", out string given) || given != token)
                return Error(out status, 401, "Invalid api-token");
            string[] path = uri.AbsolutePath.Trim('/').Split('/');
            var query = uri.Query.TrimStart('?').Split('&').Where(p => p.Contains("=")).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            string Q(string name) => query.TryGetValue(name, out string v) ? v : "";

            if (method == "GET" && path.Length == 3 && path[1] == "merchants")
                return Merchants.Contains(path[2]) ? new JObject { ["id"] = int.Parse(path[2]) } : Error(out status, 404, "Merchant not found");
            if (method == "GET" && path.Length == 2 && path[1] == "members")
            {
                if (!Merchants.Contains(Q("merchantId")))
                    return Error(out status, 404, "Merchant not found");
                JObject member = Members.FirstOrDefault(m => (string)m["merchantId"] == Q("merchantId") &&
                    (query.ContainsKey("number") ? (string)m["number"] == Q("number") : query.ContainsKey("telephone") ? (string)m["telephone"] == Q("telephone") : (string)m["email"] == Q("email")));
                return member ?? (JToken)Error(out status, 404, "Member not found");
            }
            if (method == "GET" && path.Length == 4 && path[1] == "members" && path[3] == "availablecoupons")
                return new JArray(Coupons.Where(c => (string)c["memberId"] == path[2] && !(bool)c["used"]).Select(c => { var o = (JObject)c.DeepClone(); o.Remove("used"); return o; }));
            if (method == "POST" && path.Length == 3 && path[1] == "transactions")
            {
                JObject request = path[2] == "transaction" ? JObject.Parse(body) : null;
                string memberId = request != null ? (string)request["memberId"] : Q("memberId");
                string merchantId = request != null ? (string)request["merchantId"] : Q("merchantId");
                JObject member = Members.FirstOrDefault(m => (string)m["id"] == memberId && (string)m["merchantId"] == merchantId);
                if (member == null)
                    return Error(out status, 404, "Member not found");
                double amount;
                var used = new List<JObject>();
                if (request != null)
                {
                    amount = request["transactionProducts"].Sum(p => (double)p["price"] * (double)p["qty"]);
                    foreach (JToken wanted in request["coupons"] ?? new JArray())
                    {
                        JObject coupon = Coupons.FirstOrDefault(c => (int)c["id"] == (int)wanted["id"] && (string)c["memberId"] == memberId && !(bool)c["used"]);
                        if (coupon == null)
                            return Error(out status, 400, "Coupon " + wanted["id"] + " not available");
                        used.Add(coupon);
                    }
                }
                else if (!double.TryParse(Q("amount"), NumberStyles.Number, Inv, out amount))
                    return Error(out status, 400, "Invalid amount");
                double points = Math.Floor(amount);
                member["point"] = (double)member["point"] + points;
                used.ForEach(c => c["used"] = true);
                var transaction = new JObject { ["id"] = Transactions.Count + 9001, ["memberId"] = member["id"], ["merchantId"] = member["merchantId"],
                    ["branchId"] = request != null ? request["branchId"] : Q("branchId"), ["type"] = "add_point", ["amount"] = amount, ["point"] = points,
                    ["pointBalance"] = member["point"], ["couponId"] = used.Count > 0 ? used[0]["id"] : 0 };
                Transactions.Add(transaction);
                Console.WriteLine("member " + member["id"] + ": +" + points + " points = " + member["point"] + string.Concat(used.Select(c => ", coupon " + c["id"] + " used")));
                status = 201;
                return transaction;
            }
            return Error(out status, 404, "No route for " + method + " " + uri.AbsolutePath);
        }
    }
}
