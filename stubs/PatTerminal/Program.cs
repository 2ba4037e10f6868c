// Stand-in for the pay-at-table terminal, the device that asks MiriRen for tables and checks and
// applies its payments. It sends one request and prints the reply.
//   mono PatTerminal.exe xml localhost <port> "<POSRequest>…</POSRequest>" [ca.pem]
//     PayAtTable: TLS, the XML prefixed with the count of waiting messages (one digit) and its
//     length (four digits); prints the reply as received. The server certificate must be for the
//     host and chain to the trusted roots, or to ca.pem alone when it is given.
//   mono PatTerminal.exe core 127.0.0.1 <port> '{"action": "getTables", …}'
//     CorePayAtTableDirect: TCP, the JSON prefixed with its length in two bytes, big-endian; prints
//     the reply's length prefix on one line, then its JSON.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PatTerminal
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4 || (args[0] != "xml" && args[0] != "core"))
            {
                Console.Error.WriteLine("usage: PatTerminal.exe xml|core <host> <port> <request>");
                return 2;
            }
            using (var client = new TcpClient(args[1], int.Parse(args[2])))
            {
                byte[] body = Encoding.UTF8.GetBytes(args[3]);
                if (args[0] == "xml")
                {
                    RemoteCertificateValidationCallback check = null;
                    if (args.Length > 4)
                        check = (sender, certificate, chain, errors) => ChainsTo(new X509Certificate2(args[4]), certificate, errors);
                    using (var tls = new SslStream(client.GetStream(), false, check))
                    {
                        tls.AuthenticateAsClient(args[1]);
                        byte[] request = Encoding.UTF8.GetBytes("0" + body.Length.ToString("D4") + args[3]);
                        tls.Write(request, 0, request.Length);
                        tls.Flush();
                        Console.WriteLine(new StreamReader(tls, Encoding.UTF8).ReadToEnd());
                    }
                    return 0;
                }
                var stream = client.GetStream();
                var request2 = new byte[body.Length + 2];
                request2[0] = (byte)(body.Length >> 8);
                request2[1] = (byte)body.Length;
                body.CopyTo(request2, 2);
                stream.Write(request2, 0, request2.Length);
                byte[] prefix = ReadExactly(stream, 2);
                if (prefix == null)
                {
                    Console.WriteLine("connection closed");
                    return 1;
                }
                int length = prefix[0] << 8 | prefix[1];
                Console.WriteLine(length);
                byte[] reply = ReadExactly(stream, length);
                Console.WriteLine(reply == null ? "connection closed" : Encoding.UTF8.GetString(reply));
                return 0;
            }
        }

        static bool ChainsTo(X509Certificate2 ca, X509Certificate certificate, SslPolicyErrors errors)
        {
            if ((errors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
                return false;
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.Add(ca);
            return chain.Build(new X509Certificate2(certificate)) && chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == ca.Thumbprint;
        }

        /// <summary>Reads count bytes, or returns null when the connection closes first.</summary>
        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return null;
            return buffer;
        }
    }
}
