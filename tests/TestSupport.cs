using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Enterprise.Tests
{
    /// <summary>What the tests of every part share: repository paths, free ports, programs run under Mono.</summary>
    internal static class TestSupport
    {
        /// <summary>A path in the repository, found by walking up from the test assembly to Enterprise.sln.</summary>
        internal static string RepoPath(params string[] parts)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Enterprise.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, Path.Combine(parts));
        }

        /// <summary>A loopback port nothing listens on.</summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts exe under Mono with MONO_IOMAP=all, as the README runs the programs.</summary>
        internal static Process StartMono(string exe, string args, string folder, bool redirect = false, string preload = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = redirect,
                RedirectStandardOutput = redirect,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Mono's trust store of this run (cert-sync --user writes a whole store, so runs must not share one).
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(TlsFolder(), "config");
            if (preload != null) psi.EnvironmentVariables["LD_PRELOAD"] = preload;
            return Process.Start(psi);
        }

        static string tlsFolder;

        /// <summary>
        /// The folder of this run's test CA: ca.pem, trusted by Mono for this user (cert-sync --user), and
        /// localhost.pfx (password "test"), a server certificate for DNS:localhost signed by it, which the
        /// TLS and HTTPS stand-ins load. Made once with openssl, as the README shows for a run by hand.
        /// The trust store is the folder's own (XDG_CONFIG_HOME=config), which StartMono gives every program.
        /// </summary>
        internal static string TlsFolder()
        {
            lock (typeof(TestSupport))
            {
                if (tlsFolder != null)
                    return tlsFolder;
                string dir = Path.Combine(Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "ext.cnf"), "subjectAltName=DNS:localhost\nextendedKeyUsage=serverAuth\n");
                Run(dir, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj /CN=EnterpriseTestCA-" + Guid.NewGuid().ToString("N"));
                Run(dir, "openssl", "req -newkey rsa:2048 -nodes -keyout localhost.key -out localhost.csr -subj /CN=localhost");
                Run(dir, "openssl", "x509 -req -in localhost.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 30 -extfile ext.cnf -out localhost.pem");
                Run(dir, "openssl", "pkcs12 -export -inkey localhost.key -in localhost.pem -out localhost.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                Run(dir, "env", "XDG_CONFIG_HOME=" + Path.Combine(dir, "config") + " cert-sync --user ca.pem");
                return tlsFolder = dir;
            }
        }

        static void Run(string folder, string program, string args)
        {
            var psi = new ProcessStartInfo(program, args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(program + " " + args + ": " + output);
            }
        }
    }
}
