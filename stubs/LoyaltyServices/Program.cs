// Stand-in for the three loyalty services MiriRen always reaches over https on port 443: Antavo
// (/pos-*), Freebees (/Lanvalia/1.1/GiftCard/*, /Lanvalia/1.1/Freebees/*) and Spendgo
// (/api/v1/member/status, /loyalty/accounts/*). One HTTPS listener on 127.0.0.1, addressed as
// localhost, with a certificate for DNS:localhost from a CA Mono trusts:
//   mono LoyaltyServices.exe 443 localhost.pfx <pfx password>
// Credentials, accounts and cards are the seeds at the top of Antavo.cs, Freebees.cs and Spendgo.cs;
// state lives in memory and each request is logged to standard output.
using System;

namespace StandIns
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: LoyaltyServices.exe <port> <pfx> <pfx password>");
                return 2;
            }
            var antavo = new Antavo();
            var freebees = new Freebees();
            var spendgo = new Spendgo();
            var server = new HttpServer(int.Parse(args[0]), args[1], args[2], r =>
                antavo.Serves(r.Path) ? antavo.Handle(r)
                : freebees.Serves(r.Path) ? freebees.Handle(r)
                : spendgo.Serves(r.Path) ? spendgo.Handle(r)
                : new HttpReply(404, "Not Found", "{}"));
            Console.WriteLine("loyalty services on https://localhost:" + args[0] + "/");
            server.Run();
            return 0;
        }
    }
}
