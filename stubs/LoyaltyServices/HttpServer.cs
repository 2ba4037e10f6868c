// The HTTP/1.1 plumbing the loyalty and coupon stand-ins share: a listener on 127.0.0.1 that speaks
// plain HTTP, or HTTPS with a PKCS#12 certificate (addressed as localhost), reads one request per
// connection (Content-Length body, 100-continue honoured) and writes the handler's reply, then closes.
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
    }

    public class HttpReply
    {
        public int Status = 200;
        public string Reason = "OK";
        public string ContentType = "application/json";
        public string Body = "";

        public HttpReply(int status, string reason, string body, string contentType = "application/json")
        {
            Status = status; Reason = reason; Body = body; ContentType = contentType;
        }
    }

    public class HttpServer
    {
        readonly TcpListener listener;
        readonly X509Certificate2 certificate;
        readonly Func<HttpRequestData, HttpReply> handler;
        readonly object gate = new object();

        /// <summary>pfx null: plain HTTP. Requests are handled one at a time, so state needs no locks.</summary>
        public HttpServer(int port, string pfx, string password, Func<HttpRequestData, HttpReply> handler)
        {
            if (pfx != null)
                certificate = new X509Certificate2(pfx, password);
            this.handler = handler;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public void Run()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    var request = ReadRequest(stream);
                    if (request == null)
                        return;
                    HttpReply reply;
                    lock (gate)
                    {
                        try { reply = handler(request); }
                        catch (Exception e) { reply = new HttpReply(500, "Internal Server Error", "{\"message\":\"" + e.Message.Replace("\"", "'") + "\"}"); }
                    }
                    Console.WriteLine(request.Method + " " + request.Target + " " + request.Body + " -> " + reply.Status + " " + reply.Body);
                    byte[] body = Encoding.UTF8.GetBytes(reply.Body);
                    string head = "HTTP/1.1 " + reply.Status + " " + reply.Reason + "\r\nContent-Type: " + reply.ContentType + "; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(body, 0, body.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("connection error: " + e.Message);
            }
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
