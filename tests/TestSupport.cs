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
        internal static Process StartMono(string exe, string args, string folder, bool redirect = false)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = redirect,
                RedirectStandardOutput = redirect,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }
    }
}
