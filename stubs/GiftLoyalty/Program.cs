// Stand-ins for the gift-card and loyalty services MiriRen (002) calls, one mode per provider, each a
// TLS server on 127.0.0.1 (addressed as localhost) with the certificate of the given pfx (password "test"):
//   mono GiftLoyalty.exe givex <port> <pfx> <user> <password> <card=balance[:pin]>...     TLS socket
//   mono GiftLoyalty.exe ackroo <port> <pfx> <token> <device> <card=gift:loyalty>...     HTTPS
//   mono GiftLoyalty.exe anycard <port> <pfx> <apiKey> <user> <password> <locId> <token seconds> <card=balance[:pin]>...  HTTPS
//   mono GiftLoyalty.exe datacandy <port> <pfx> <mid> <mpw> <appUser> <appPw> <appKey> <card=balance|new|promo>...  HTTPS
// Amounts in the seeds are in dollars. State (cards, journals) lives in memory; it prints "ready".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using StandIns;

namespace GiftLoyalty
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: GiftLoyalty <givex|ackroo|anycard|datacandy> <port> <pfx> <credentials> <cards>...");
                return 2;
            }
            int port = int.Parse(args[1]);
            string[] rest = args.Skip(3).ToArray();
            StreamServer server;
            switch (args[0])
            {
                case "givex": server = new StreamServer(port, args[2], "test", new Givex(rest).Serve); break;
                case "ackroo": server = Http(port, args[2], new Ackroo(rest).Handle); break;
                case "anycard": server = Http(port, args[2], new AnyCard(rest).Handle); break;
                case "datacandy": server = Http(port, args[2], new DataCandy(rest).Handle); break;
                default: Console.Error.WriteLine("unknown mode " + args[0]); return 2;
            }
            server.Protocols = SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls;
            Console.WriteLine("ready");
            server.Run();
            return 0;
        }

        /// <summary>Serves HTTP/1.1 requests on a connection one after the other (keep-alive), one at a time; a handler's exception drops the connection.</summary>
        static HttpServer Http(int port, string pfx, Func<HttpRequestData, HttpReply> handle) => new HttpServer(port, pfx, "test", handle) { KeepAlive = true, AnswerExceptions = false };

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
    }
}
