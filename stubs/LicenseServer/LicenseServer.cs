// Stand-in for the RENLAREX licence server: a TLS 1.2 server on 127.0.0.1 that reads one licence
// request (licence-file or merchant-token check) and always answers the refusal, verdict byte 3F at
// offset 2 of a 72-byte reply. It makes a throw-away self-signed certificate for CN=localhost with
// the openssl command and writes it where the plug-in looks for its CA (STPI_CA.pem beside the DLL).
//   mono LicenseServer.exe <port> <path of STPI_CA.pem to write>
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace LicenseServer
{
    public class RefusingLicenseServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private int refusals;

        public Action<string> Log = s => { };

        /// <summary>How many licence requests were answered with the refusal.</summary>
        public int Refusals { get { return refusals; } }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public RefusingLicenseServer(int port, string caPemPath)
        {
            string dir = Path.Combine(Path.GetTempPath(), "licsrv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=localhost");
                OpenSsl(dir, "pkcs12 -export -inkey key.pem -in cert.pem -out server.pfx -passout pass:stand-in -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                certificate = new X509Certificate2(Path.Combine(dir, "server.pfx"), "stand-in");
                File.Copy(Path.Combine(dir, "cert.pem"), caPemPath, true);
            }
            finally
            {
                Directory.Delete(dir, true);
            }

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static void OpenSsl(string dir, string arguments)
        {
            var psi = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new IOException("openssl " + arguments + " failed: " + err);
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                try
                {
                    using (client)
                    using (var ssl = new SslStream(client.GetStream(), false))
                    {
                        ssl.ReadTimeout = 5000;
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        byte[] request = new byte[4096];
                        int n = ssl.Read(request, 0, request.Length);
                        byte[] reply = new byte[72];
                        reply[2] = 0x3F;
                        ssl.Write(reply);
                        ssl.Flush();
                        Interlocked.Increment(ref refusals);
                        Log("licence request of " + n + " bytes refused (3F)");
                    }
                }
                catch (Exception e) { Log("error: " + e.Message); }
            }
        }

        public void Dispose() { listener.Stop(); }

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: LicenseServer.exe <port> <STPI_CA.pem to write>");
                return 2;
            }
            var server = new RefusingLicenseServer(int.Parse(args[0]), args[1]) { Log = s => Console.WriteLine(s) };
            Console.WriteLine("licence server (always refuses) on 127.0.0.1:" + server.Port + ", CA written to " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
