// Stand-in for the Connect'n'Go wallet service that MiriRen (002, acquirer 2002) calls: HTTPS on
// 127.0.0.1 (addressed as localhost), one request per connection.
//   mono ConnectnGo.exe <port> <localhost.pfx> <pfx password> <seed>…
//     client:   U:<client_id>:<client_secret>:<username>:<password>:<tenant id>
//     wallet:   W:<card uid>:<wallet_id>:<firstname>:<lastname>
//     cashless: C:<card uid>:<cashless type id>:<name>:<balance>
//     item:     I:<card uid>:<prepurchaseitem type id>:<external id>:<name>:<balance>
//     benefit:  B:<card uid>:<benefit id>:<name>:<discount id>:<percentage>:<amount>:<balance>:<external product id>
// POST /oauth/token (password grant, every credential checked) issues a bearer token and a
// refresh_token; /api/v1/* wants that token and the client's x-tenant-id (401 otherwise).
// GET /api/v1/wallet/content/{uid}; POST /api/v1/wallet/transaction debits (holds) cashless,
// items or benefits and returns an authorization_number each; PUT completes holds under the
// transaction_id; DELETE refunds by authorization_number (PUT and DELETE answer with that number as
// id and authorization_number). Answers are 200 with a status per entry.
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

namespace ConnectnGo
{
    class Hold { public int Authorization; public string Group, Card; public int TypeId; public decimal Amount; public string CompletedIn; public bool Refunded; }

    static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly object Gate = new object();
        static readonly List<string[]> Clients = new List<string[]>();
        static readonly Dictionary<string, JObject> Wallets = new Dictionary<string, JObject>();
        static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>(); // access token -> tenant
        static readonly Dictionary<int, Hold> Holds = new Dictionary<int, Hold>();
        static int lastAuthorization = 880000;

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ConnectnGo.exe <port> <localhost.pfx> <password> [U:…|W:…|C:…|I:…|B:…]…");
                return 2;
            }
            foreach (string[] s in args.Skip(3).Select(a => a.Split(':')))
            {
                if (s[0] == "U") { Clients.Add(s.Skip(1).ToArray()); continue; }
                if (s[0] == "W")
                {
                    Wallets[s[1]] = new JObject { ["wallet_id"] = int.Parse(s[2]), ["uid"] = s[1], ["account"] = new JObject { ["firstname"] = s[3], ["lastname"] = s[4], ["image"] = "https://localhost/avatars/" + s[2] + ".png" },
                        ["cashless"] = new JArray(), ["prepurchaseitems"] = new JArray(), ["benefits"] = new JArray() };
                    continue;
                }
                JObject w = Wallets[s[1]];
                if (s[0] == "C")
                    ((JArray)w["cashless"]).Add(new JObject { ["balance"] = decimal.Parse(s[4], Inv), ["cashless_type"] = new JObject { ["id"] = int.Parse(s[2]), ["name"] = s[3] } });
                else if (s[0] == "I")
                    ((JArray)w["prepurchaseitems"]).Add(new JObject { ["unlimited"] = false, ["balance"] = int.Parse(s[5]),
                        ["prepurchaseitem_type"] = new JObject { ["id"] = int.Parse(s[2]), ["external_id"] = s[3], ["name"] = s[4], ["productengine"] = new JObject { ["id"] = 1, ["name"] = "Lanvalia POS" } } });
                else
                    ((JArray)w["benefits"]).Add(new JObject { ["id"] = int.Parse(s[2]), ["name"] = s[3], ["balance"] = int.Parse(s[7]), ["unlimited"] = false,
                        ["discount"] = new JObject { ["id"] = int.Parse(s[4]), ["percentage"] = double.Parse(s[5], Inv), ["amount"] = double.Parse(s[6], Inv) },
                        ["external_products"] = new JArray(new JObject { ["id"] = 1, ["external_id"] = s[8], ["name"] = s[8], ["productengine"] = new JObject { ["id"] = 1, ["name"] = "Lanvalia POS" } }),
                        ["external_categories"] = new JArray() });
            }
            var certificate = new X509Certificate2(args[1], args[2]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Connect'n'Go stand-in on https://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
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
                    int status = 200;
                    JToken answer;
                    lock (Gate)
                        answer = Answer(first[0], first[1].Split('?')[0], headers, text, ref status);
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

        static JToken Answer(string method, string path, Dictionary<string, string> headers, string body, ref int status)
        {
            if (method == "POST" && path == "/oauth/token")
            {
                JObject login = JObject.Parse(body);
                string[] c = Clients.FirstOrDefault(x => (string)login["grant_type"] == "password" && (string)login["client_id"] == x[0] && (string)login["client_secret"] == x[1]
                    && (string)login["username"] == x[2] && (string)login["password"] == x[3]);
                if (c == null)
                {
                    status = 401;
                    return new JObject { ["error"] = "invalid_grant", ["message"] = "The user credentials were incorrect." };
                }
                string access = "at-" + Guid.NewGuid().ToString("N");
                Tokens[access] = c[4];
                return new JObject { ["token_type"] = "Bearer", ["expires_in"] = 3600, ["access_token"] = access, ["refresh_token"] = "rt-" + Guid.NewGuid().ToString("N") };
            }
            headers.TryGetValue("authorization", out string authorization);
            headers.TryGetValue("x-tenant-id", out string tenant);
            if (authorization == null || !authorization.StartsWith("Bearer ") || !Tokens.TryGetValue(authorization.Substring(7), out string owner) || owner != tenant)
            {
                status = 401;
                return new JObject { ["message"] = "Unauthenticated." };
            }
            if (method == "GET" && path.StartsWith("/api/v1/wallet/content/"))
            {
                if (Wallets.TryGetValue(path.Substring("/api/v1/wallet/content/".Length), out JObject wallet))
                    return wallet;
                status = 404;
                return new JObject { ["message"] = "Wallet not found." };
            }
            if (path != "/api/v1/wallet/transaction")
            {
                status = 404;
                return new JObject { ["message"] = "No route for " + method + " " + path };
            }
            JObject request = JObject.Parse(body);
            var reply = new JObject();
            foreach (string group in new[] { "cashless", "prepurchaseitems", "benefits" })
                if (request[group] is JArray entries)
                    reply[group] = new JArray(entries.Select(e => Entry(method, group, request, (JObject)e)));
            return reply;
        }

        /// <summary>Cashless amounts are dollars; items and benefits are counted in whole units.</summary>
        static JToken Count(string group, decimal value) => group == "cashless" ? new JValue(value) : new JValue((int)value);

        static JObject Entry(string method, string group, JObject request, JObject entry)
        {
            var result = new JObject();
            string error = null;
            if (method == "POST")
            {
                JObject wallet = Wallets.Values.FirstOrDefault(w => (int)w["wallet_id"] == (int)request["wallet_id"]);
                string key = group == "cashless" ? "cashless_type_id" : group == "prepurchaseitems" ? "prepurchaseitem_type_id" : "id";
                int typeId = (int)entry[key];
                decimal amount = group == "cashless" ? (decimal)entry["amount"] : (decimal)entry["quantity"];
                JObject account = wallet == null ? null : (JObject)wallet[group].FirstOrDefault(a =>
                    (int)(group == "cashless" ? a["cashless_type"]["id"] : group == "prepurchaseitems" ? a["prepurchaseitem_type"]["id"] : a["id"]) == typeId);
                if (account == null)
                    error = wallet == null ? "Wallet not found." : "No such account in the wallet.";
                else if (amount <= 0 || (decimal)account["balance"] < amount)
                    error = "Insufficient balance.";
                else
                {
                    account["balance"] = Count(group, (decimal)account["balance"] - amount);
                    var hold = new Hold { Authorization = ++lastAuthorization, Group = group, Card = (string)wallet["uid"], TypeId = typeId, Amount = amount };
                    Holds[hold.Authorization] = hold;
                    Console.WriteLine(group + " " + typeId + " of " + hold.Card + ": -" + amount.ToString(Inv) + " = " + ((decimal)account["balance"]).ToString(Inv) + " (authorization " + hold.Authorization + ")");
                    result["id"] = hold.Authorization;
                    result["authorization_number"] = hold.Authorization;
                }
                result[key] = typeId;
                result[group == "cashless" ? "amount" : "quantity"] = Count(group, amount);
            }
            else
            {
                int number = (int)entry["authorization_number"];
                if (!Holds.TryGetValue(number, out Hold hold) || hold.Group != group)
                    error = "Authorization " + number + " not found.";
                else if (hold.Refunded)
                    error = "Authorization " + number + " already refunded.";
                else if (method == "PUT")
                {
                    hold.CompletedIn = (string)request["transaction_id"];
                    Console.WriteLine("authorization " + number + " completed in transaction " + hold.CompletedIn);
                    result["id"] = number;
                    result["authorization_number"] = number;
                }
                else
                {
                    JObject account = (JObject)Wallets[hold.Card][group].First(a =>
                        (int)(group == "cashless" ? a["cashless_type"]["id"] : group == "prepurchaseitems" ? a["prepurchaseitem_type"]["id"] : a["id"]) == hold.TypeId);
                    decimal back = group == "cashless" && entry["amount"] != null ? Math.Min((decimal)entry["amount"], hold.Amount) : hold.Amount;
                    account["balance"] = Count(group, (decimal)account["balance"] + back);
                    hold.Refunded = true;
                    Console.WriteLine("authorization " + number + " refunded " + back.ToString(Inv) + " = " + ((decimal)account["balance"]).ToString(Inv));
                    result["id"] = number;
                    result["authorization_number"] = number;
                    result[group == "cashless" ? "amount" : "quantity"] = Count(group, back);
                }
            }
            result["status"] = error == null ? "SUCCESS" : "FAILED";
            result["error"] = error;
            return result;
        }
    }
}
