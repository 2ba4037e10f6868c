// Stand-ins for the gift-card and loyalty services MiriRen (002) calls, one mode per provider, each a
// TLS server on 127.0.0.1 (addressed as localhost) with the certificate of the given pfx (password "test"):
//   mono GiftLoyalty.exe givex <port> <pfx> <user> <password> <card=balance[:pin]>...     TLS socket
//   mono GiftLoyalty.exe ackroo <port> <pfx> <token> <device> <card=gift:loyalty>...     HTTPS
//   mono GiftLoyalty.exe anycard <port> <pfx> <apiKey> <user> <password> <locId> <token seconds> <card=balance[:pin]>...  HTTPS
//   mono GiftLoyalty.exe datacandy <port> <pfx> <mid> <mpw> <appUser> <appPw> <card=balance|new|promo>...  HTTPS
// Amounts in the seeds are in dollars. State (cards, journals) lives in memory; it prints "ready".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace GiftLoyalty
{
    /// <summary>One HTTP request: method, path, query and form fields, headers and body.</summary>
    class HttpRequest
    {
        public string Method, Path, Body = "";
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : "";
        public string this[string name] => Query.TryGetValue(name, out var v) ? v : null;

        public static void ParseFields(string text, Dictionary<string, string> into)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                into[Uri.UnescapeDataString(key.Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
        }
    }

    /// <summary>An HTTP reply: status, content type, extra headers and body.</summary>
    class HttpReply
    {
        public int Status = 200;
        public string ContentType = "application/json", Body = "";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public HttpReply(string body, int status = 200) { Body = body; Status = status; }
    }

    static class Program
    {
        static X509Certificate2 certificate;
        static readonly object state = new object();

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: GiftLoyalty <givex|ackroo|anycard|datacandy> <port> <pfx> <credentials> <cards>...");
                return 2;
            }
            certificate = new X509Certificate2(args[2], "test");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            string[] rest = args.Skip(3).ToArray();
            Action<SslStream> serve;
            switch (args[0])
            {
                case "givex": serve = new Givex(rest).Serve; break;
                case "ackroo": serve = Http(new Ackroo(rest).Handle); break;
                case "anycard": serve = Http(new AnyCard(rest).Handle); break;
                case "datacandy": serve = Http(new DataCandy(rest).Handle); break;
                default: Console.Error.WriteLine("unknown mode " + args[0]); return 2;
            }
            Console.WriteLine("ready");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (client)
                        using (var ssl = new SslStream(client.GetStream(), false))
                        {
                            ssl.ReadTimeout = 10000;
                            ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                            serve(ssl);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>Parses cents from a dollar text such as "12.5" or "$12.34"; null when it is no amount.</summary>
        public static long? Cents(string text)
        {
            if (text == null) return null;
            decimal d;
            if (!decimal.TryParse(text.Trim().TrimStart('$'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d)) return null;
            return (long)Math.Round(d * 100);
        }

        public static string Dollars(long cents) => (cents / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Reads seeds "card=a:b:c" into card → fields.</summary>
        public static Dictionary<string, string[]> Seeds(IEnumerable<string> args)
            => args.Where(a => a.Contains("=")).ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1).Split(':'));

        /// <summary>Serves HTTP/1.1 requests on one connection, one at a time, under the state lock.</summary>
        static Action<SslStream> Http(Func<HttpRequest, HttpReply> handle) => ssl =>
        {
            while (true)
            {
                var request = ReadRequest(ssl);
                if (request == null) return;
                HttpReply reply;
                lock (state)
                    reply = handle(request);
                Console.WriteLine(request.Method + " " + request.Path + " -> " + reply.Status + " " + reply.Body);
                var head = new StringBuilder("HTTP/1.1 " + reply.Status + " " + (reply.Status == 200 ? "OK" : "Error") + "\r\n");
                byte[] body = Encoding.UTF8.GetBytes(reply.Body);
                head.Append("Content-Type: " + reply.ContentType + "\r\nContent-Length: " + body.Length + "\r\n");
                foreach (var h in reply.Headers) head.Append(h.Key + ": " + h.Value + "\r\n");
                head.Append("\r\n");
                byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
                ssl.Write(headBytes, 0, headBytes.Length);
                ssl.Write(body, 0, body.Length);
                ssl.Flush();
            }
        };

        static HttpRequest ReadRequest(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line)) return null;
            string[] parts = line.Split(' ');
            var request = new HttpRequest { Method = parts[0] };
            string target = parts[1];
            int q = target.IndexOf('?');
            request.Path = q < 0 ? target : target.Substring(0, q);
            if (q >= 0) HttpRequest.ParseFields(target.Substring(q + 1), request.Query);
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            int length = int.Parse(request.Header("Content-Length") == "" ? "0" : request.Header("Content-Length"));
            if (request.Header("Expect").StartsWith("100"))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }
            var body = new byte[length];
            for (int read = 0, n; read < length; read += n)
                if ((n = stream.Read(body, read, length - read)) <= 0) return null;
            request.Body = Encoding.UTF8.GetString(body);
            if (request.Header("Content-Type").StartsWith("application/x-www-form-urlencoded"))
                HttpRequest.ParseFields(request.Body, request.Query);
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            try
            {
                while ((b = stream.ReadByte()) >= 0 && b != '\n')
                    if (b != '\r') bytes.Add((byte)b);
                if (b < 0 && bytes.Count == 0) return null;
            }
            catch (IOException) { return null; }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }
    }
}
