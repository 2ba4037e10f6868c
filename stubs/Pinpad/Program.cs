// Stand-in for the card terminal (pinpad) of 001_EFTLORDATIX, run from the command line:
//   mono Pinpad.exe tcp <port>     listens on 127.0.0.1:<port>
//   mono Pinpad.exe serial         creates a pty and prints its path (the host's comPort)
using System;
using System.Threading;

namespace Pinpad
{
    static class Program
    {
        static int Main(string[] args)
        {
            Action<string> log = s => Console.WriteLine(s);
            if (args.Length == 2 && args[0] == "tcp")
            {
                var pinpad = new TcpPinpad(int.Parse(args[1])) { Log = log };
                Console.WriteLine("TCP pinpad listening on 127.0.0.1:" + pinpad.Port + " (amount " + PinpadReply.DeclineAmount + " cents is declined)");
            }
            else if (args.Length == 1 && args[0] == "serial")
            {
                var pinpad = new SerialPinpad { Log = log };
                Console.WriteLine("serial pinpad on " + pinpad.PortName + " (amount " + PinpadReply.DeclineAmount + " cents is declined)");
            }
            else
            {
                Console.Error.WriteLine("usage: Pinpad.exe tcp <port> | serial");
                return 2;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
