/*
 * Drives MevWebServices end to end against a separate MevWebService process that the StandIn class
 * fixture starts once for all tests, on a free port, capturing its console output. Each test
 * builds its own MevWebServices, usually through Connected, which applies Config and then an
 * environment pointing its base and enrolment URLs at that process. Replies are JSON strings that
 * Reply parses. Effects that appear asynchronously, such as the service's printed lines or the log
 * file, are polled through Eventually. TemporaryCertificate adds a certificate to the current
 * user's personal store so that lookups by serial number have something to find, and removes it on
 * Dispose.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MevWebDriver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// 004_MevWebDriver through its public entry MevWebServices, against the stand-in service
    /// stubs/MevWebService (started once for the class). Run under Mono, where ECDSA/CNG throw
    /// NotImplementedException: enrolment, transactions and the report stop there.
    /// </summary>
    public class MevWebDriverTests : IClassFixture<MevWebDriverTests.StandIn>
    {
        /// <summary>
        /// Configuration JSON given to SetupConfiguration. Tests read back NO_TPS and TIMEOUT, and
        /// compare echoed GST_NO/QST_NO with NO_TPS and NO_TVQ. The TIMEOUT pair is written as
        /// ",\"TIMEOUT\":30000" so that one Replace can strip it.
        /// </summary>
        private const string Config = "{\"CN\":\"Restaurant Test\",\"O\":\"MEV-A1B2-C3D4\",\"OU\":\"MEV-0000-0006.17\",\"SN\":\"CaisseTest\",\"GN\":\"ER0001\","
            + "\"NO_TPS\":\"123456789RT0001\",\"NO_TVQ\":\"1234567890TQ0001\",\"IDPARTN\":\"MEV-0000-0006\",\"IDSEV\":\"MEV-0000-0006.17.0x00.00\","
            + "\"IDVERSI\":\"16\",\"VERSI\":\"8.6.1\",\"VERSIPARN\":\"8.6.1\",\"CODCERTIF\":\"FOB201999999\",\"TIMEOUT\":30000}";
        /// <summary>
        /// The single fixture instance that xUnit creates for the class and passes to every test's
        /// constructor, so all tests talk to the same service process.
        /// </summary>
        private readonly StandIn m_StandIn;

        public MevWebDriverTests(StandIn standIn)
        {
            m_StandIn = standIn;
        }

        /// <summary>
        /// GetConfiguration returns more than was given: it adds S and an L value shaped as a sign
        /// and hh:mm. Dropping TIMEOUT makes SetupConfiguration throw an ArgumentException or a
        /// subclass rather than return false.
        /// </summary>
        [Fact]
        public void ConfigurationRoundTripsAndRequiresTimeout()
        {
            var mev = new MevWebServices();
            Assert.True(mev.SetupConfiguration(Config));
            JObject config = JObject.Parse(mev.GetConfiguration());
            Assert.Equal("123456789RT0001", (string)config["NO_TPS"]);
            Assert.Equal(30000, (int)config["TIMEOUT"]);
            Assert.Equal("QC", (string)config["S"]);
            Assert.Matches(@"^[+-]\d\d:\d\d$", (string)config["L"]);
            Assert.ThrowsAny<ArgumentException>(() => mev.SetupConfiguration(Config.Replace(",\"TIMEOUT\":30000", "")));
        }

        /// <summary>
        /// BASEURL alone is enough for AddUser to reach StandIn. A later SetEnvironment carrying
        /// only UTILISATEURSURL replaces that URL, so DeleteUser goes elsewhere, while the earlier
        /// settings are kept.
        /// </summary>
        [Fact]
        public void EnvironmentBaseUrlSetsTheServicesAndOverridesWin()
        {
            MevWebServices mev = Connected();
            JObject environment = JObject.Parse(mev.GetEnvironment());
            Assert.Equal(m_StandIn.BaseUrl, (string)environment["BASEURL"]);
            Assert.Equal("DEV", (string)environment["ENVIRN"]);
            Assert.Equal("HTTP Status Code : 200", (string)Reply(mev.AddUser("{\"USERNAME\":\"env\"}"))["StatusCode"]);

            // No service is started on this FreePort port, so the call fails to connect and the
            // reply carries one error naming ConnectFailure instead of throwing.
            Assert.True(mev.SetEnvironment("{\"UTILISATEURSURL\":\"http://127.0.0.1:" + TestSupport.FreePort() + "/utilisateur\"}"));
            JObject refused = Reply(mev.DeleteUser("{\"USERNAME\":\"env\"}"));
            Assert.Equal(1, (int)refused["ErrorMessageCount"]);
            Assert.Contains("ConnectFailure", (string)refused["ErrorMessage1"]);
        }

        /// <summary>
        /// The user is added with spaces around the name, yet deleting the bare name succeeds, so
        /// the spaces are dropped before the name is stored. A second delete of that name gets the
        /// service's 400, reported in the Srm error fields.
        /// </summary>
        [Fact]
        public void UsersAreAddedAndDeletedAndAnUnknownUserIsRefused()
        {
            MevWebServices mev = Connected();
            JObject added = Reply(mev.AddUser("{\"USERNAME\":\" alice \"}"));
            Assert.Equal("HTTP Status Code : 200", (string)added["StatusCode"]);
            // casEssai echoes CASESSAI from Connected's environment. GST_NO and QST_NO echo
            // Config's NO_TPS and NO_TVQ.
            Assert.Equal("000.000", (string)added["casEssai"]);
            Assert.Equal("123456789RT0001", (string)added["GST_NO"]);
            Assert.Equal("1234567890TQ0001", (string)added["QST_NO"]);
            Assert.Equal(0, (int)Reply(mev.DeleteUser("{\"USERNAME\":\"alice\"}"))["SrmErrorMessageCount"]);

            JObject unknown = Reply(mev.DeleteUser("{\"USERNAME\":\"alice\"}"));
            Assert.Equal("HTTP Status Code : 400", (string)unknown["StatusCode"]);
            Assert.Equal(1, (int)unknown["SrmErrorMessageCount"]);
            Assert.Contains("alice est inconnu", (string)unknown["SrmErrorMessage1"]);
        }

        /// <summary>
        /// Needs no environment, since the image is produced locally. The PNG-like base64 must load
        /// as a Bitmap 150 pixels wide, and ZXing must decode it back to the same text. Empty data
        /// yields the encoder's message. A JSON array instead of an object only has to yield some
        /// ErrorMessage1.
        /// </summary>
        [Fact]
        public void GenerateQrGivesAnImageOfTheDataAndRefusesEmptyDataOrAnArray()
        {
            var mev = new MevWebServices();
            string base64 = (string)Reply(mev.GenerateQR("{\"data\":\"https://cnfr.qr.mev-web.ca?f=abc123\",\"height\":\"150\",\"width\":\"150\"}"))["QR"];
            using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
            {
                Assert.Equal(150, image.Width);
                Assert.Equal("https://cnfr.qr.mev-web.ca?f=abc123", new ZXing.BarcodeReader().Decode(image).Text);
            }
            Assert.Equal("Found empty contents", (string)Reply(mev.GenerateQR("{\"data\":\"\"}"))["ErrorMessage1"]);
            Assert.NotNull((string)Reply(mev.GenerateQR("[\"https://cnfr.qr.mev-web.ca?f=abc123\"]"))["ErrorMessage1"]);
        }

        /// <summary>
        /// serial is kept outside the using block so that a fresh connection with the same serial
        /// can be tried after Dispose has removed the certificate. It then finds nothing, and
        /// GetCertificateDates answers an empty object.
        /// </summary>
        [Fact]
        public void CertificatePresenceAndDatesFollowTheStore()
        {
            string serial;
            using (var certificate = new TemporaryCertificate())
            {
                serial = certificate.SerialNumber;
                MevWebServices mev = Connected(serial);
                Assert.True(mev.IsCertificatePresent());
                JObject dates = Reply(mev.GetCertificateDates());
                Assert.Matches(@"^\d{14}$", (string)dates["START_DATE"]);
                Assert.Matches(@"^\d{14}$", (string)dates["END_DATE"]);
                // The certificate runs from an hour ago to 30 days and an hour ahead, so the count
                // lands near 30. The 29..31 range absorbs however the driver rounds partial days.
                Assert.InRange(int.Parse((string)dates["DAYS_REMAINING"]), 29, 31);
            }
            MevWebServices without = Connected(serial);
            Assert.False(without.IsCertificatePresent());
            Assert.Equal("{}", without.GetCertificateDates());
        }

        /// <summary>
        /// Both the instance that deleted the certificate and a fresh one must report it gone. The
        /// revocation is checked in StandIn's output, which a reader thread fills, hence
        /// Eventually.
        /// </summary>
        [Fact]
        public void DeleteCertificateRevokesItAndRemovesItFromTheStore()
        {
            using (var certificate = new TemporaryCertificate())
            {
                MevWebServices mev = Connected(certificate.SerialNumber);
                JObject deleted = Reply(mev.DeleteMevWebCertificate());
                Assert.Contains("HTTP Status Code : 200", (string)deleted["RESULT"]);
                Assert.Equal("000.000", (string)deleted["casEssai"]);
                Assert.False(mev.IsCertificatePresent());
                Assert.False(Connected(certificate.SerialNumber).IsCertificatePresent());
                Assert.True(Eventually(() => m_StandIn.Output.Contains("revoked " + certificate.SerialNumber)));
            }
        }

        /// <summary>
        /// The log lands in MevWebDriver.log in the working directory and is read through
        /// ReadShared while the driver may still hold it. Logging is switched off in finally so
        /// later tests run without it.
        /// </summary>
        [Fact]
        public void LoggingWritesMevWebDriverLog()
        {
            var mev = new MevWebServices();
            mev.SetLoggingEnabled(true);
            try
            {
                // An empty USERNAME is refused with a validation message. This works on an
                // instance with no environment set.
                Assert.Equal("Nom d'usager invalide", (string)Reply(mev.AddUser("{\"USERNAME\":\"\"}"))["ErrorMessage1"]);
                string log = Path.Combine(Environment.CurrentDirectory, "MevWebDriver.log");
                Assert.True(Eventually(() => File.Exists(log) && ReadShared(log).Contains("Nom d'usager invalide")));
            }
            finally
            {
                mev.SetLoggingEnabled(false);
            }
        }

        /// <summary>
        /// Both calls catch the failure and report it as exactly one ErrorMessage rather than
        /// throwing. Comparing with a new NotImplementedException's Message avoids hard-coding the
        /// runtime's wording.
        /// </summary>
        [Fact]
        public void EnrolAndReplaceStopAtTheKeyStepUnderMono()
        {
            MevWebServices mev = Connected();
            foreach (string reply in new[] { mev.CreateMevWebCertificate(), mev.ReplaceMevWebCertificate() })
            {
                Assert.Equal(1, (int)Reply(reply)["ErrorMessageCount"]);
                Assert.Equal(new NotImplementedException().Message, (string)Reply(reply)["ErrorMessage1"]);
            }
        }

        /// <summary>
        /// Unlike enrolment, these two calls let the exception escape to the caller. The
        /// transaction payload is minimal, with empty sections and amounts where 10 + 0.5 + 1 =
        /// 11.5.
        /// </summary>
        [Fact]
        public void TransactionsAndReportSignOutsideTheTryUnderMono()
        {
            using (var certificate = new TemporaryCertificate())
            {
                MevWebServices mev = Connected(certificate.SerialNumber);
                Assert.Throws<NotImplementedException>(() => mev.AddTransactions("{\"reqTrans\":{\"transActu\":{\"sectActi\":{},\"noTrans\":\"1\","
                    + "\"mont\":{\"avantTax\":\"10\",\"TPS\":\"0.5\",\"TVQ\":\"1\",\"apresTax\":\"11.5\"},\"noTax\":{},\"signa\":{\"actu\":\"\",\"preced\":\"=\"},\"SEV\":{}}}}"));
                Assert.Throws<NotImplementedException>(() => mev.UserReport("{\"userName\":\"alice\",\"lastTransAmount\":\"11.5\",\"globalReport\":\"false\"}"));
            }
        }

        /// <summary>
        /// Returns an instance configured with Config whose environment targets StandIn. serial
        /// selects which store certificate the driver looks for; tests that touch no certificate
        /// keep the default.
        /// </summary>
        private MevWebServices Connected(string serial = "")
        {
            var mev = new MevWebServices();
            Assert.True(mev.SetupConfiguration(Config));
            Assert.True(mev.SetEnvironment(new JObject
            {
                ["ENVIRN"] = "DEV", ["CASESSAI"] = "000.000", ["APPRLINIT"] = "SEV", ["IDAPPRL"] = "0000-0000-0000",
                ["SRSSERIALNUMBER"] = serial, ["BASEURL"] = m_StandIn.BaseUrl, ["ENROLEMENTURL"] = m_StandIn.BaseUrl + "/enrolement"
            }.ToString()));
            return mev;
        }

        private static JObject Reply(string json) => JObject.Parse(json);

        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), then checks once more so that a
        /// success arriving during the last sleep still counts.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file open even while a writer keeps it open for writing. A
        /// plain read-only open could be refused.
        /// </summary>
        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The stand-in MEV-WEB service on a free port; its console output is kept.
        /// </summary>
        public sealed class StandIn : IDisposable
        {
            private readonly Process m_Process;
            /// <summary>
            /// Written on the process's output thread and read by tests through Output, so both
            /// sides lock on this builder.
            /// </summary>
            private readonly StringBuilder m_Output = new StringBuilder();

            /// <summary>
            /// Under Mono the exe is started through the mono command, with its quoted path before
            /// the port; elsewhere it runs directly with the port as its only argument.
            /// Construction blocks until a line containing "listening" arrives. After 20 seconds it
            /// throws with everything captured so far. BaseUrl is set only once the service is up.
            /// </summary>
            public StandIn()
            {
                int port = TestSupport.FreePort();
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MevWebService.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                var started = new ManualResetEventSlim();
                m_Process = new Process { StartInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port) { UseShellExecute = false, RedirectStandardOutput = true } };
                m_Process.OutputDataReceived += (sender, e) =>
                {
                    // e.Data is null when the stream ends. AppendLine then adds an empty line, and
                    // the null check below keeps the start test from failing on it.
                    lock (m_Output)
                        m_Output.AppendLine(e.Data);
                    if (e.Data != null && e.Data.Contains("listening"))
                        started.Set();
                };
                m_Process.Start();
                // Asynchronous reading begins only after Start and after the handler is attached,
                // so the first lines, including "listening", are not lost.
                m_Process.BeginOutputReadLine();
                if (!started.Wait(20000))
                    throw new InvalidOperationException("MevWebService did not start: " + Output);
                BaseUrl = "http://127.0.0.1:" + port;
            }

            public string BaseUrl { get; }

            public string Output
            {
                get { lock (m_Output) return m_Output.ToString(); }
            }

            /// <summary>
            /// Kills the service only if it is still running, then releases the Process handle in
            /// every case.
            /// </summary>
            public void Dispose()
            {
                if (!m_Process.HasExited)
                    m_Process.Kill();
                m_Process.Dispose();
            }
        }

        /// <summary>
        /// A self-signed certificate (no private key) in CurrentUser\My, valid 30 days, removed on
        /// Dispose. Mono lacks CertificateRequest, so there Mono.Security builds it.
        /// </summary>
        private sealed class TemporaryCertificate : IDisposable
        {
            private readonly X509Certificate2 m_Certificate;

            /// <summary>
            /// A 1024-bit RSA key signs the certificate. On Mono, Mono.Security's builder is found
            /// by reflection and driven through dynamic, since it is not referenced at compile
            /// time. Otherwise SelfSigned uses CertificateRequest. The exported certificate is
            /// added to CurrentUser\My, where tests find it by SerialNumber.
            /// </summary>
            public TemporaryCertificate()
            {
                using (var rsa = new RSACryptoServiceProvider(1024))
                {
                    // The validity starts an hour back and ends an hour past 30 days. The
                    // certificate is therefore already valid when used, and it still reports about
                    // 30 days remaining.
                    DateTime start = DateTime.Now.AddHours(-1), end = DateTime.Now.AddDays(30).AddHours(1);
                    Type builderType = Type.GetType("Mono.Security.X509.X509CertificateBuilder, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                    byte[] raw;
                    if (builderType != null)
                    {
                        dynamic builder = Activator.CreateInstance(builderType, (byte)3);
                        // A new GUID gives each instance its own 16-byte serial, so entries left
                        // in the store by other runs never match.
                        builder.SerialNumber = Guid.NewGuid().ToByteArray();
                        builder.IssuerName = builder.SubjectName = "CN=MevWebDriverTests";
                        builder.NotBefore = start.ToUniversalTime();
                        builder.NotAfter = end.ToUniversalTime();
                        builder.SubjectPublicKey = rsa;
                        builder.Hash = "SHA256";
                        raw = builder.Sign(rsa);
                    }
                    else
                        raw = SelfSigned(rsa, start, end);
                    m_Certificate = new X509Certificate2(raw);
                }
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(m_Certificate);
                }
            }

            /// <summary>
            /// The serial in the hex form X509Certificate2 reports. Tests pass it to Connected, and
            /// Dispose searches the store with it.
            /// </summary>
            public string SerialNumber => m_Certificate.SerialNumber;

            // Apart, so that Mono compiles it only if called.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static byte[] SelfSigned(RSA rsa, DateTime start, DateTime end)
            {
                return new CertificateRequest("CN=MevWebDriverTests", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(start, end).Export(X509ContentType.Cert);
            }

            /// <summary>
            /// Removes by looking the serial up in a freshly opened store rather than by the held
            /// object, so every entry with that serial goes.
            /// </summary>
            public void Dispose()
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // validOnly is false because a self-signed certificate would fail chain
                    // validation and would otherwise not be found.
                    foreach (X509Certificate2 found in store.Certificates.Find(X509FindType.FindBySerialNumber, SerialNumber, false))
                        store.Remove(found);
                }
            }
        }
    }
}
