using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>A stand-in program run under Mono whose output lines are kept (its log of what it received).</summary>
    public sealed class StandIn : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public StandIn(string name, string args, string preload = null)
        {
            process = TestSupport.StartMono(TestSupport.RepoPath("stubs", name, "bin", "Debug", "net48", name + ".exe"), args, TestSupport.RepoPath("tests"), true, preload);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert.True(SpinWait.SpinUntil(() => Lines.Count > 0, 20000), name + " did not start");
        }

        public List<string> Lines { get { lock (lines) return lines.ToList(); } }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }
    }

    /// <summary>One MiriRen (with the pty shim, for the serial terminal) and the Moneris stand-ins, started once.</summary>
    public sealed class MonerisStandIns : IDisposable
    {
        public readonly MiriRenGateway Gateway = new MiriRenGateway(false, TestSupport.RepoPath("stubs", "Pinpad", "bin", "libptyioctl.so"));
        public readonly int PospadPort = TestSupport.FreePort();
        public readonly StandIn Pospad;
        public readonly int CloudPort = TestSupport.FreePort();
        public readonly StandIn Cloud;

        public MonerisStandIns()
        {
            Pospad = new StandIn("Pospad", "tcp " + PospadPort + " merchant=M100 terminal=T200");
            string tls = TestSupport.TlsFolder();
            Cloud = new StandIn("MonerisCloud", CloudPort + " \"" + System.IO.Path.Combine(tls, "localhost.pfx") + "\" test store7 token7 P4007");
        }

        public void Dispose()
        {
            Pospad.Dispose();
            Cloud.Dispose();
            Gateway.Dispose();
        }
    }

    public class MiriRenMonerisTests : IClassFixture<MonerisStandIns>
    {
        readonly MonerisStandIns s;

        public MiriRenMonerisTests(MonerisStandIns standIns) { s = standIns; }

        string P400Init(int language, int port) =>
            "{\"TransactionType\": 20, \"Acquirer\": 4, \"Language\": " + language + ", \"LogPath\": \"" + s.Gateway.LogPath("moneris") +
            "\", \"DeviceModel\": 16, \"CommunicationType\": 1, \"IpAddress\": \"127.0.0.1\", \"NoPort\": " + port + ", \"Timeout\": 5000, \"PrintOnPOS\": 1}";

        /// <summary>Initialization then the requests on a lane; the replies of the requests.</summary>
        List<JObject> Run(int lane, string init, params string[] requests)
        {
            var output = s.Gateway.Pos(lane, new[] { init }.Concat(requests).ToArray());
            Assert.Equal(1, (int)MiriRenGateway.Reply(output[1])["Result"]);
            return output.Skip(2).Select(MiriRenGateway.Reply).ToList();
        }

        static List<string> Lines(JToken receipt) => receipt["Lines"].Select(l => ((string)l["Text"]).Trim()).ToList();

        [Theory]
        [InlineData(1, "TRANSACTION COMPLETED")]
        [InlineData(0, "TRANSACTION COMPLETEE")]
        public void P400Tcp_Purchase_IsApprovedWithTheTerminalsReceipts(int language, string message)
        {
            var sale = Run(1, P400Init(language, s.PospadPort), "{\"TransactionType\": 1, \"Amount\": 1250, \"NoCheck\": 42}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
            Assert.Equal(1250, (int)sale["Amount"]);
            Assert.Equal(1250, (int)sale["Total"]);
            Assert.Equal(1, (int)sale["CardBrand"]);
            string auth = (string)sale["NoTransaction"];
            Assert.Matches(@"^\d{6}$", auth);
            var customer = Lines(sale["CustomerReceipt"]);
            Assert.Equal(new[] { "PURCHASE", "AMOUNT $12.50", "INVOICE 42", "AUTH # " + auth, "APPROVED - THANK YOU", "CUSTOMER COPY" },
                customer.Where(l => l.StartsWith("PURCHASE") || l.StartsWith("AMOUNT") || l.StartsWith("INVOICE") || l.StartsWith("AUTH") || l.StartsWith("APPROVED") || l.EndsWith("COPY")));
            Assert.Equal("MERCHANT COPY", Lines(sale["MerchantReceipt"]).Last());
            // The tip configuration (57, tips off) and the reset (97) went before the purchase.
            var log = s.Pospad.Lines;
            int purchase = log.LastIndexOf("<- 00|1250|||||42");
            Assert.Equal("<- 97", log[purchase - 2]);
            Assert.Contains("<- 57|0", log.Take(purchase));
        }

        string CloudInit(int language, string token = "token7") =>
            "{\"TransactionType\": 20, \"Acquirer\": 4, \"Language\": " + language + ", \"LogPath\": \"" + s.Gateway.LogPath("cloud") +
            "\", \"DeviceModel\": 14, \"CfgAddressA\": \"localhost:" + s.CloudPort + "\", \"Username\": \"store7\", \"Password\": \"" + token +
            "\", \"NoDevice\": \"P4007\", \"Timeout\": 5000, \"PrintOnPOS\": 1}";

        [Theory]
        [InlineData(1, "SUCCESS")]
        [InlineData(0, "SUCCÈS")]
        public void Cloud_Purchase_IsApprovedWithItsReceiptAndTransactionIds(int language, string message)
        {
            var sale = Run(2, CloudInit(language), "{\"TransactionType\": 1, \"Amount\": 2500, \"NoCheck\": 77}").Single();

            Assert.Equal(1, (int)sale["Result"]);
            Assert.Equal(message, (string)sale["Message"]);
            Assert.Equal(2500, (int)sale["Amount"]);
            Assert.Equal(2500, (int)sale["Total"]);
            Assert.Equal("4242", (string)sale["Last4"]);
            var ids = ((string)sale["NoTransaction"]).Split('@');
            Assert.StartsWith("77-", ids[0]);
            var customer = Lines(sale["CustomerReceipt"]);
            Assert.Equal(new[] { "TERMINAL P4007", "PURCHASE", "VISA ************4242", "AMOUNT $25.00", "RECEIPT " + ids[0], "TRANS " + ids[1], "APPROVED - THANK YOU", "CUSTOMER COPY" }, customer);
            Assert.Equal("MERCHANT COPY", Lines(sale["MerchantReceipt"]).Last());
        }
    }
}
