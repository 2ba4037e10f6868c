// Stand-in for the Moneris P400 terminal in POSPAD mode (MiriRen's EftMonerisCANProcess, models 16 and
// 9), run from the command line:
//   mono Pospad.exe tcp <port> [options]   listens on 127.0.0.1:<port>; answers as a terminal in DHC mode
//   mono Pospad.exe serial [options]       creates a pty, prints its path (/dev/pts/N), and runs in SPT
//                                          mode: a sale's host message goes through MiriRen to the host
// Options: merchant=<id> terminal=<id> (the ids the 90 initialization sets), uninitialized (it then asks
// for an initialization: 052 to a tip configuration, 160 to a sale or refund, until a 90 arrives).
// It prints each command it receives and each frame it answers.
using System;
using System.Linq;
using System.Threading;

namespace Pospad
{
    static class Program
    {
        static int Main(string[] args)
        {
            var terminal = new Terminal { Log = s => Console.WriteLine(s) };
            foreach (string a in args.Skip(1))
            {
                if (a.StartsWith("merchant=")) terminal.Merchant = a.Substring(9);
                else if (a.StartsWith("terminal=")) terminal.TerminalId = a.Substring(9);
                else if (a == "uninitialized") terminal.Initialized = false;
            }
            if (args.Length >= 2 && args[0] == "tcp")
            {
                var link = new TcpLink(int.Parse(args[1]), terminal);
                Console.WriteLine("P400 POSPAD listening on 127.0.0.1:" + link.Port);
            }
            else if (args.Length >= 1 && args[0] == "serial")
            {
                terminal.HostRelay = true;
                var link = new PtyLink(terminal);
                Console.WriteLine(link.PortName);
            }
            else
            {
                Console.Error.WriteLine("usage: Pospad.exe tcp <port> | serial [merchant=<id>] [terminal=<id>] [uninitialized]");
                return 2;
            }
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
