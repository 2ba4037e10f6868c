using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pinpad;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The EFT_RENLAREX plug-in (001) run through its example host under Mono, against the pinpad
    /// and licence-server stand-ins started here. Pinpad jobs go through MockDoAction (and the serial
    /// run through PinpadClient), since DoAction stops at the licence gate.
    /// </summary>
    public class EftRenlarexTests : IClassFixture<EftRenlarexTests.ExampleCopy>, IDisposable
    {
        /// <summary>A private copy of the example's output folder: the working directory of each run.</summary>
        public class ExampleCopy : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "eftrenlarex-" + Guid.NewGuid().ToString("N"));

            public ExampleCopy()
            {
                // Debug is tried before Release. If neither holds RenlarexExample.exe, First
                // throws and every test in the class fails.
                string built = new[] { "Debug", "Release" }.Select(c => TestSupport.RepoPath("001_EFTLORDATIX", "example", "bin", c, "net48"))
                    .First(d => File.Exists(Path.Combine(d, "RenlarexExample.exe")));
                // Files whose full path contains "C:" are left out of the copy.
                foreach (string f in Directory.GetFiles(built, "*", SearchOption.AllDirectories).Where(f => !f.Contains("C:")))
                {
                    // Cutting the build folder plus one separator gives the relative path. This
                    // keeps subfolders such as requests in the same place under Dir.
                    string to = Path.Combine(Dir, f.Substring(built.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
            }

            /// <summary>
            /// Runs once after all tests of the class, removing every run's files, including the
            /// config folder.
            /// </summary>
            public void Dispose() { Directory.Delete(Dir, true); }
        }

        private readonly string dir;
        private readonly TcpPinpad pinpad = new TcpPinpad(0);

        public EftRenlarexTests(ExampleCopy copy) { dir = copy.Dir; }

        public void Dispose() { pinpad.Dispose(); }

        /// <summary>Runs the example with the stand-in pinpad's port; returns its standard output.</summary>
        private string Run(params string[] args) { return RunWith(null, null, args); }

        private string RunWith(string preload, Action<Process> drive, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths and request strings reach
            // the example as single arguments.
            var psi = new ProcessStartInfo("mono", "RenlarexExample.exe port=" + pinpad.Port + " " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            };
            // MONO_IOMAP=all makes Mono map Windows-style paths (backslashes, differing case) onto
            // the file system the example runs on.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The grace-period file lives under the application-data folder: keep it private to the run.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(dir, "config");
            // LD_PRELOAD loads the given shared library into the mono process before it starts.
            if (preload != null) psi.EnvironmentVariables["LD_PRELOAD"] = preload;
            using (var p = Process.Start(psi))
            {
                var errors = new System.Text.StringBuilder();
                // Standard error is collected asynchronously. Its text then appears in the
                // exit-code failure message, and it cannot fill its pipe.
                p.ErrorDataReceived += (s, e) => errors.AppendLine(e.Data);
                p.BeginErrorReadLine();
                // The callback runs before ReadToEndAsync starts, so it can read lines itself.
                // Whatever it leaves unread becomes the returned output.
                drive?.Invoke(p);
                var output = p.StandardOutput.ReadToEndAsync();
                // A run that hangs is killed after 60 seconds. The following WaitForExit() without
                // a timeout also waits for the asynchronous standard error reading to finish,
                // before ExitCode and the errors text are used.
                if (!p.WaitForExit(60000)) p.Kill();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "exit code " + p.ExitCode + ": " + errors);
                return output.Result;
            }
        }

        /// <summary>
        /// The path is relative to the working directory, the copied example folder.
        /// </summary>
        private static string Request(string name) { return Path.Combine("requests", name + ".xml"); }

        [Theory]
        [InlineData("sale", "sale", "1250", "12.50")]
        [InlineData("refund", "refund", "525", "5.25")]
        [InlineData("voidsale", "voidsale", "1250", "12.50")]
        [InlineData("preauth", "preauth", "3000", "30.00")]
        [InlineData("finalize", "finalize", "2000", "25.50")]
        [InlineData("tipadjust", "tipadjust", "2000", "23.00")]
        [InlineData("gettoken", "gettoken", null, "0.00")]
        public void CardTransactionOnTcpPinpad(string request, string wireType, string cents, string amount)
        {
            string answer = Run("--mock", Request(request));

            var sent = PinpadReply.Fields(pinpad.Requests.Single());
            Assert.Equal(wireType, sent["transactiontype"]);
            if (cents != null) Assert.Equal(cents, sent["baseamount"]);
            // The acknowledgement can come after the example has answered, so the test polls for
            // up to 5 seconds until exactly one ack is recorded and it is true.
            Assert.True(SpinWait.SpinUntil(() => pinpad.Acks.Count == 1 && pinpad.Acks[0], 5000));
            Assert.Contains("Result=\"SUCCESS\"", answer);
            Assert.Contains("<MaskedFolio>411111******1111</MaskedFolio>", answer);
            Assert.Contains("<Amount>" + amount + "</Amount>", answer);
            Assert.Contains("<RefNo>1001</RefNo>", answer);
            Assert.Contains("<Line01>RENLAREX TEST TERMINAL</Line01>", answer);
            if (request == "gettoken") Assert.Contains("<TokenData>", answer);
        }

        [Fact]
        public void DeclinedSaleAnswersTheDecline()
        {
            string answer = Run("--mock", Request("decline"));

            Assert.Equal("5100", PinpadReply.Fields(pinpad.Requests.Single())["baseamount"]);
            Assert.Contains("Result=\"ERROR\"", answer);
            Assert.Contains("<ErrorNumber>94</ErrorNumber>", answer);
        }

        [Fact]
        public void SaleOnSerialPinpad()
        {
            // The serial test needs the native pty shim. The assertion message gives the command
            // that builds it.
            string shim = TestSupport.RepoPath("stubs", "Pinpad", "bin", "libptyioctl.so");
            Assert.True(File.Exists(shim), "build the pty shim first: gcc -shared -fPIC -o stubs/Pinpad/bin/libptyioctl.so stubs/Pinpad/ptyioctl.c -ldl");
            using (var serial = new SerialPinpad())
            {
                string answer = RunWith(shim, null, "communicationMode=comm", "comPort=" + serial.PortName, "--serial", Request("sale"));

                var sent = PinpadReply.Fields(serial.Requests.Single());
                Assert.Equal("sale", sent["transactiontype"]);
                Assert.Equal("1250", sent["baseamount"]);
                // The one serial frame received must have had a correct LRC checksum.
                Assert.True(serial.LrcOk.Single());
                Assert.True(SpinWait.SpinUntil(() => serial.Acks.Count == 1 && serial.Acks[0], 5000));
                Assert.Contains("Result=\"SUCCESS\"", answer);
                Assert.Contains("<Amount>12.50</Amount>", answer);
            }
        }

        [Theory]
        [InlineData("ping", "ping", null)]
        [InlineData("closebatch", "closebatch", null)]
        [InlineData("summary", "summary", null)]
        [InlineData("settlement", "settlement", null)]
        [InlineData("report-detail", "report", "reporttype^detail")]
        [InlineData("report-summary", "report", "reporttype^summary")]
        [InlineData("report-lastsettlement", "report", "reporttype^last settlement")]
        [InlineData("reprint-invoice", "reprint", "reprinttype^invoice^invoicenumber^42")]
        [InlineData("reprint-sequence", "reprint", "reprinttype^sequence^sequence^0007")]
        [InlineData("reprint-last", "reprint", "reprinttype^last transaction")]
        public void BatchAndTerminalOperation(string request, string wireType, string selector)
        {
            string answer = Run("--mock", Request(request));

            string sent = pinpad.Requests.Single();
            Assert.Equal(wireType, PinpadReply.Fields(sent)["transactiontype"]);
            if (selector != null) Assert.EndsWith(selector, sent);
            Assert.Contains("Result=\"SUCCESS\"", answer);
            Assert.Contains(" OK</Description>", answer);
        }

        [Fact]
        public void DoActionWithoutLicenceIsRefused()
        {
            // Without --mock the run goes through DoAction and its licence gate. The refusing
            // server listens on a free port and is given the copied STPI_CA.pem.
            using (var licence = new LicenseServer.RefusingLicenseServer(0, Path.Combine(dir, "STPI_CA.pem")))
            {
                string answer = Run("licensePort=" + licence.Port, Request("sale"));

                Assert.True(SpinWait.SpinUntil(() => licence.Refusals == 1, 5000));
                Assert.Empty(pinpad.Requests);
                Assert.Contains("<ErrorNumber>91</ErrorNumber>", answer);
                // The message may come in English or French, so either text passes, and the whole
                // answer is shown on failure.
                Assert.True(answer.Contains("Cannot connect to the terminal. Please retry.") || answer.Contains("Impossible de se connecter au terminal"), answer);
            }
        }

        [Fact]
        public void RawPassthroughReturnsThePinpadReply()
        {
            const string body = "transactiontype^ping^merchantid^1";

            string reply = Run("--raw", body.Length.ToString("00000") + body);

            Assert.Equal(body, pinpad.Requests.Single());
            Assert.StartsWith("responsecode^00^responsedetails^PING OK", reply);
        }

        [Fact]
        public void PluginVersion()
        {
            Assert.Equal("1.35.00", Run("--version").Trim());
        }

        [Fact]
        public void TrayMenuExitEndsTheMessageLoop()
        {
            // The callback skips lines until one starts with "tray menu:". If output ends first,
            // line is null and the Equal fails. Writing Exit to standard input should end the tray
            // loop and print "tray closed" into the rest of the output.
            string output = RunWith(null, p =>
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("tray menu:")) { }
                Assert.Equal("tray menu: Configuration, Exit", line);
                p.StandardInput.WriteLine("Exit");
            }, "--tray");

            Assert.Contains("tray closed", output);
        }

        [Theory]
        [InlineData("noamount", "99")]
        [InlineData("unknowntype", "98")]
        public void RequestMistakeNeverReachesThePinpad(string request, string code)
        {
            string answer = Run("--mock", Request(request));

            Assert.Empty(pinpad.Requests);
            Assert.Contains("<ErrorNumber>" + code + "</ErrorNumber>", answer);
        }

        [Fact]
        public void UnreachablePinpadAnswersCannotConnect()
        {
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            string answer = Run("port=" + port, "--mock", Request("sale"));

            Assert.Contains("<ErrorNumber>91</ErrorNumber>", answer);
        }
    }
}
