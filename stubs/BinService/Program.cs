// Stand-in for the BIN-range service that MiriRen's P400 path (EftMonerisCANProcess, through the
// VelCloud HTTP client) asks for the card-number prefixes to load into the terminal:
// GET /partners/binRanges on 127.0.0.1, plain HTTP, or HTTPS (address it as localhost) when a
// certificate is given. It checks the "Authorization: Bearer <token>" and "Licence: <n>" headers the
// client sends (401 otherwise) and answers the ranges it holds as [{"BinRange":4512},...].
//   mono BinService.exe <port> <token> <licence> <range,range,...> [server.pfx pfx-password]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace BinService
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4 && args.Length != 6)
            {
                Console.Error.WriteLine("usage: BinService.exe <port> <token> <licence> <range,range,...> [server.pfx pfx-password]");
                return 2;
            }
            string token = args[1], licence = args[2];
            int[] ranges = args[3].Split(',').Select(int.Parse).ToArray();
            var certificate = args.Length == 6 ? new X509Certificate2(args[4], args[5]) : null;
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("BIN service on " + (certificate != null ? "https://localhost:" : "http://127.0.0.1:") + ((IPEndPoint)listener.LocalEndpoint).Port + "/partners/binRanges");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (client)
                        {
                            Stream stream = client.GetStream();
                            if (certificate != null)
                            {
                                var ssl = new SslStream(stream);
                                ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                                stream = ssl;
                            }
                            string head = "";
                            while (!head.EndsWith("\r\n\r\n")) { int b = stream.ReadByte(); if (b < 0) return; head += (char)b; }
                            string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            Func<string, string> header = name => lines.Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
                            Console.WriteLine(lines[0]);
                            string status = "200 OK", body;
                            if (!lines[0].StartsWith("GET /partners/binRanges ")) { status = "404 Not Found"; body = "{\"error\":\"not found\"}"; }
                            else if (header("Authorization") != "Bearer " + token || header("Licence") != licence) { status = "401 Unauthorized"; body = "{\"error\":\"invalid token or licence\"}"; }
                            else body = "[" + string.Join(",", ranges.Select(r => "{\"BinRange\":" + r + "}")) + "]";
                            Console.WriteLine(status + " " + body);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(reply, 0, reply.Length);
                            stream.Flush();
                        }
                    }
                    catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
