// Stand-in for the Moneris host that MiriRen's EftMonerisCANProcess relays the serial P400's host
// messages to (SPT mode): TLS 1.2 on 127.0.0.1 (address it as localhost), one message per connection,
// each a 2-byte length (high byte first) and the terminal's host data "code|merchant|terminal|amount|
// original approval", as the Pospad stand-in writes it. The answer, framed the same way, is
// "responseCode|approval": the merchant must be the one the host knows (else 150), 51.00 is declined
// (051), a correction (11/12) needs an approved, uncorrected original of that amount (else 481);
// approvals are numbered from 500001.
//   mono MonerisHost.exe <port> <server.pfx> <pfx password> <merchant id>
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StandIns;

namespace MonerisHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: MonerisHost.exe <port> <server.pfx> <pfx password> <merchant id>");
                return 2;
            }
            string merchant = args[3];
            var approved = new Dictionary<string, string>(); // approval -> code|amount, while it may be corrected
            int approval = 500000;
            var server = new StreamServer(int.Parse(args[0]), args[1], args[2], ssl =>
            {
                byte[] head = ReadExactly(ssl, 2);
                string message = Encoding.ASCII.GetString(ReadExactly(ssl, head[0] << 8 | head[1]));
                Console.WriteLine("<- " + message);
                string[] f = message.Split('|');
                string answer;
                lock (approved)
                {
                    if (f.Length < 5 || f[1] != merchant) answer = "150|";
                    else if (f[3] == "5100") answer = "051|";
                    else if (f[0] == "11" || f[0] == "12")
                    {
                        string original = (f[0] == "11" ? "00" : "04") + "|" + f[3];
                        answer = approved.TryGetValue(f[4], out string o) && o == original ? "000|" + (++approval).ToString("000000") : "481|";
                        if (answer != "481|") approved.Remove(f[4]);
                    }
                    else
                    {
                        answer = "000|" + (++approval).ToString("000000");
                        approved[approval.ToString("000000")] = f[0] + "|" + f[3];
                    }
                }
                Console.WriteLine("-> " + answer);
                // One write: MiriRen takes a single read as the whole answer.
                byte[] a = Encoding.ASCII.GetBytes("  " + answer);
                a[0] = (byte)((a.Length - 2) >> 8);
                a[1] = (byte)(a.Length - 2);
                ssl.Write(a, 0, a.Length);
                ssl.Flush();
            });
            Console.WriteLine("Moneris host listening on localhost:" + server.Port);
            server.Run();
            return 0;
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var b = new byte[n];
            for (int read = 0; read < n;)
            {
                int r = s.Read(b, read, n - read);
                if (r <= 0) throw new IOException("closed");
                read += r;
            }
            return b;
        }
    }
}
