// Stand-in for the BIN-range service that MiriRen's P400 path (EftMonerisCANProcess, through the
// VelCloud HTTP client) asks for the card-number prefixes to load into the terminal:
// GET /partners/binRanges on 127.0.0.1, plain HTTP, or HTTPS (address it as localhost) when a
// certificate is given. It checks the "Authorization: Bearer <token>" and "Licence: <n>" headers the
// client sends (401 otherwise) and answers the ranges it holds as [{"BinRange":4512},...].
//   mono BinService.exe <port> <token> <licence> <range,range,...> [server.pfx pfx-password]
using System;
using System.Linq;
using StandIns;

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
            bool tls = args.Length == 6;
            var server = new HttpServer(int.Parse(args[0]), tls ? args[4] : null, tls ? args[5] : null, r =>
            {
                if (r.Method != "GET" || r.Target != "/partners/binRanges") return new HttpReply("{\"error\":\"not found\"}", 404) { Reason = "Not Found" };
                if (r.Header("Authorization") != "Bearer " + token || r.Header("Licence") != licence) return new HttpReply("{\"error\":\"invalid token or licence\"}", 401) { Reason = "Unauthorized" };
                return new HttpReply("[" + string.Join(",", ranges.Select(n => "{\"BinRange\":" + n + "}")) + "]");
            });
            Console.WriteLine("BIN service on " + (tls ? "https://localhost:" : "http://127.0.0.1:") + server.Port + "/partners/binRanges");
            server.Run();
            return 0;
        }
    }
}
