// The TCP/TLS and HTTP/1.1 plumbing the stand-ins of stubs/ share (LoyaltyServices, VelCloudCoupons,
// ConnectnGo, WinWin, GiftLoyalty, SeeMyApps, PayFacto, CardConnect, MonerisCloud, MonerisHost,
// BinService), each linking this file into its project with <Compile Include="..\Shared\HttpServer.cs" />.
// StreamServer accepts on 127.0.0.1, plain TCP or TLS with a PKCS#12 certificate (addressed as
// localhost), and hands each connection's stream to the stand-in. HttpServer reads one request per
// connection (Content-Length body, 100-continue honoured) and writes the handler's reply, then closes
// (or, with KeepAlive, reads the next request).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace StandIns
{
    public class HttpRequestData
    {
        public string Method, Target, Path, Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] RawBody = new byte[0];
        public string Body => Encoding.UTF8.GetString(RawBody);
        Dictionary<string, string> fields;

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

        /// <summary>A query parameter, URL-decoded; null when absent.</summary>
        public string QueryValue(string name)
        {
            foreach (string pair in (Query ?? "").Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == name)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return null;
        }

        /// <summary>A field of the query or of an application/x-www-form-urlencoded body (which wins), URL-decoded; null when absent.</summary>
        public string this[string name]
        {
            get
            {
                if (fields == null)
                {
                    fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    ParseFields(Query ?? "", fields);
                    if ((Header("Content-Type") ?? "").StartsWith("application/x-www-form-urlencoded"))
                        ParseFields(Body, fields);
                }
                return fields.TryGetValue(name, out var v) ? v : null;
            }
        }

        static void ParseFields(string text, Dictionary<string, string> into)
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

    public class HttpReply
    {
        public int Status = 200;
        public string Reason = "OK";
        /// <summary>Written as is in the Content-Type header.</summary>
        public string ContentType = "application/json";
        public string Body = "";
        /// <summary>Further headers, written after Content-Length.</summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        /// <summary>The content type is sent with "; charset=utf-8".</summary>
        public HttpReply(int status, string reason, string body, string contentType = "application/json")
        {
            Status = status; Reason = reason; Body = body; ContentType = contentType + "; charset=utf-8";
        }

        /// <summary>Reason "OK" below 300, "Error" otherwise; content type application/json unless set.</summary>
        public HttpReply(string body, int status = 200)
        {
            Status = status; Reason = status < 300 ? "OK" : "Error"; Body = body;
        }
    }

    /// <summary>
    /// Accepts connections on 127.0.0.1, each on a thread of its own, and hands serve the connection's
    /// stream (TLS when a pfx is given), which is closed after it. Errors are printed, not thrown.
    /// </summary>
    public class StreamServer
    {
        readonly TcpListener listener;
        readonly X509Certificate2 certificate;
        readonly Action<Stream> serve;

        /// <summary>The TLS versions accepted.</summary>
        public SslProtocols Protocols = SslProtocols.Tls12;

        /// <summary>pfx null: plain TCP. The listener is started here, so Port is the one bound.</summary>
        public StreamServer(int port, string pfx, string password, Action<Stream> serve)
        {
            if (pfx != null)
                certificate = new X509Certificate2(pfx, password);
            this.serve = serve;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Run()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Accept(client)) { IsBackground = true }.Start();
            }
        }

        void Accept(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    if (certificate == null)
                    {
                        Serve(stream);
                        return;
                    }
                    using (var ssl = new SslStream(stream, false))
                    {
                        ssl.AuthenticateAsServer(certificate, false, Protocols, false);
                        Serve(ssl);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("connection error: " + e.Message);
            }
        }

        protected virtual void Serve(Stream stream) => serve(stream);
    }

    public class HttpServer : StreamServer
    {
        readonly Func<HttpRequestData, HttpReply> handler;
        readonly object gate = new object();

        /// <summary>Reads further requests on the connection instead of closing it after one (no "Connection: close").</summary>
        public bool KeepAlive;

        /// <summary>A handler's exception is answered 500 with its message; false: the connection is dropped instead.</summary>
        public bool AnswerExceptions = true;

        /// <summary>pfx null: plain HTTP. Requests are handled one at a time, so state needs no locks.</summary>
        public HttpServer(int port, string pfx, string password, Func<HttpRequestData, HttpReply> handler)
            : base(port, pfx, password, null)
        {
            this.handler = handler;
        }

        protected override void Serve(Stream stream)
        {
            do
            {
                var request = ReadRequest(stream);
                if (request == null)
                    return;
                HttpReply reply;
                lock (gate)
                {
                    try { reply = handler(request); }
                    catch (Exception e) when (AnswerExceptions) { reply = new HttpReply(500, "Internal Server Error", "{\"message\":\"" + e.Message.Replace("\"", "'") + "\"}"); }
                }
                Console.WriteLine(request.Method + " " + request.Target + " " + request.Body + " -> " + reply.Status + " " + reply.Body);
                byte[] body = Encoding.UTF8.GetBytes(reply.Body);
                var head = new StringBuilder("HTTP/1.1 " + reply.Status + " " + reply.Reason + "\r\nContent-Type: " + reply.ContentType + "\r\nContent-Length: " + body.Length + "\r\n");
                foreach (var h in reply.Headers)
                    head.Append(h.Key + ": " + h.Value + "\r\n");
                head.Append(KeepAlive ? "\r\n" : "Connection: close\r\n\r\n");
                byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
                stream.Flush();
            }
            while (KeepAlive);
        }

        static HttpRequestData ReadRequest(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
                return null;
            string[] parts = line.Split(' ');
            var request = new HttpRequestData { Method = parts[0], Target = parts[1] };
            int q = request.Target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? request.Target : request.Target.Substring(0, q));
            request.Query = q < 0 ? "" : request.Target.Substring(q + 1);
            while ((line = ReadLine(stream)) != "")
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if ((request.Header("Expect") ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
                stream.Flush();
            }
            int length = int.Parse(request.Header("Content-Length") ?? "0");
            request.RawBody = new byte[length];
            for (int read = 0, n; read < length; read += n)
                if ((n = stream.Read(request.RawBody, read, length - read)) <= 0)
                    throw new IOException("body cut short");
            return request;
        }

        static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    bytes.Add((byte)b);
            return b < 0 && bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
        }
    }
}
