/*
 * Runs a fixed sequence of MevWebServices calls against the service whose base URL is given on the
 * command line, and prints each reply, or the exception it raised, after the name of the call.
 * Configuration and environment are set first, before the certificate, user, transaction, QR and
 * report calls. Each call goes through Show, so one failing call does not stop the calls after it.
 * A certificate is created only when no serial number is passed. The run ends by deleting the
 * certificate and asking again whether one is present.
 */
using System;
using System.IO;
using MevWebDriver;
using Newtonsoft.Json.Linq;

namespace MevWebDriverExample
{
    /// <summary>
    /// Calls the MevWebDriver library in order against a MEV-WEB service (the stand-in in
    /// stubs/MevWebService) and prints each JSON reply.
    /// Usage: MevWebDriverExample &lt;base url, e.g. http://127.0.0.1:8089&gt; [SRS certificate serial number]
    /// The QR image goes to qr.bmp and the log to MevWebDriver.log, both in the current folder.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Without a base URL the program prints its usage and exits with code 2 before any
            // service call is made.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MevWebDriverExample <base url> [SRS certificate serial number]");
                Environment.Exit(2);
            }
            string baseUrl = args[0].TrimEnd('/');
            // An empty serial stands for no existing certificate and makes the program create one
            // further down.
            string serial = args.Length > 1 ? args[1] : "";

            var mev = new MevWebServices();
            mev.SetLoggingEnabled(true);

            Show("SetupConfiguration", () => mev.SetupConfiguration(new JObject
            {
                ["CN"] = "Restaurant Exemple", ["O"] = "MEV-A1B2-C3D4", ["OU"] = "MEV-0000-0006.17",
                ["SN"] = "Caisse01", ["GN"] = "ER0001", ["NO_TPS"] = "123456789RT0001", ["NO_TVQ"] = "1234567890TQ0001",
                ["IDPARTN"] = "MEV-0000-0006", ["IDSEV"] = "MEV-0000-0006.17.0x0000000000000000.00", ["IDVERSI"] = "16",
                ["VERSI"] = "8.6.1", ["VERSIPARN"] = "8.6.1", ["CODCERTIF"] = "FOB201999999", ["TIMEOUT"] = 5000
            }.ToString()));
            // BASEURL sets the five service addresses; the enrolment address derived from it puts
            // "certificats." before the host, so it is given explicitly as well.
            Show("SetEnvironment", () => mev.SetEnvironment(new JObject
            {
                ["ENVIRN"] = "DEV", ["CASESSAI"] = "000.000", ["APPRLINIT"] = "SEV", ["IDAPPRL"] = "0000-0000-0000",
                ["SRSSERIALNUMBER"] = serial, ["BASEURL"] = baseUrl, ["ENROLEMENTURL"] = baseUrl + "/enrolement"
            }.ToString()));
            Show("GetEnvironment", () => mev.GetEnvironment());
            Show("GetConfiguration", () => mev.GetConfiguration());
            // A certificate is created only when no serial number was passed on the command line.
            if (serial == "")
                Show("CreateMevWebCertificate", () => mev.CreateMevWebCertificate());
            Show("IsCertificatePresent", () => mev.IsCertificatePresent());
            Show("GetCertificateDates", () => mev.GetCertificateDates());
            Show("ReplaceMevWebCertificate", () => mev.ReplaceMevWebCertificate());
            Show("AddUser", () => mev.AddUser("{\"USERNAME\":\"caissier1\"}"));
            Show("DeleteUser", () => mev.DeleteUser("{\"USERNAME\":\"caissier1\"}"));
            // Deletes the same user a second time, so the reply to deleting a user already removed
            // is printed as well.
            Show("DeleteUser (again)", () => mev.DeleteUser("{\"USERNAME\":\"caissier1\"}"));
            Show("AddTransactions", () => mev.AddTransactions(Transaction));
            Show("GenerateQR", () =>
            {
                // The reply is parsed as JSON. If it is not JSON, JObject.Parse throws, and Show
                // prints the exception instead of a reply.
                string reply = mev.GenerateQR("{\"data\":\"https://cnfr.qr.mev-web.ca?f=exemple\",\"height\":\"200\",\"width\":\"200\"}");
                var qr = JObject.Parse(reply);
                // The QR field holds base64 image data. Its decoded bytes are written to qr.bmp.
                // The printed value is then cut to its first 40 characters, so the console does
                // not show the whole image.
                if (qr["QR"] != null)
                {
                    File.WriteAllBytes("qr.bmp", Convert.FromBase64String((string)qr["QR"]));
                    qr["QR"] = ((string)qr["QR"]).Substring(0, 40) + "... (written to qr.bmp)";
                }
                return qr.ToString(Newtonsoft.Json.Formatting.None);
            });
            Show("UserReport", () => mev.UserReport(Report));
            Show("DeleteMevWebCertificate", () => mev.DeleteMevWebCertificate());
            Show("IsCertificatePresent", () => mev.IsCertificatePresent());
        }

        /// <summary>
        /// Runs one call and prints "name: reply". Any exception is caught and printed as "threw"
        /// with its full type name and message, so the sequence goes on.
        /// </summary>
        private static void Show(string call, Func<object> action)
        {
            object reply;
            try
            {
                reply = action();
            }
            catch (Exception exception)
            {
                reply = "threw " + exception.GetType().FullName + ": " + exception.Message;
            }
            Console.WriteLine(call + ": " + reply);
        }

        private const string Transaction = @"{""reqTrans"":{""transActu"":{
            ""sectActi"":{""abrvt"":""RBC"",""typServ"":""TBL"",""noTabl"":""12"",""nbClint"":""2""},
            ""noTrans"":""0000001234"",""nomMandt"":""Restaurant Exemple"",""nomUtil"":""caissier1"",""relaCommer"":""B2C"",
            ""datTrans"":"""",""utc"":"""",
            ""items"":[{""qte"":""1"",""descr"":""Poutine"",""unitr"":""10"",""prix"":""10"",""tax"":""FP"",""acti"":""RES""}],
            ""mont"":{""avantTax"":""10"",""TPS"":""0.50"",""TVQ"":""1.00"",""apresTax"":""11.50""},
            ""noTax"":{""noTPS"":""123456789RT0001"",""noTVQ"":""1234567890TQ0001""},
            ""commerElectr"":""N"",""typTrans"":""RFER"",""modPai"":""ARG"",""modImpr"":""FAC"",""formImpr"":""PAP"",""modTrans"":""OPE"",
            ""signa"":{""actu"":"""",""preced"":""========================================================================================""},
            ""emprCertifSEV"":"""",""SEV"":{}}}}";

        private const string Report = @"{""userName"":""caissier1"",""lastTransNo"":""0000001234"",""lastTransAmount"":""11.50"",
            ""lastTransDate"":""20240105120000"",""reportYear"":""2024"",""transCountTotal"":""1"",""transCountPayment"":""1"",
            ""avantTaxes"":""10"",""gstValue"":""0.50"",""qstValue"":""1.00"",""apresTaxes"":""11.50"",""ajustement"":""0"",
            ""montantDu"":""11.50"",""globalReport"":""false"",""singleUser"":""true"",""utilisateurConnectionDate"":""20240105080000"",
            ""reportDate"":""20240105180000"",""adresse"":""1 rue Principale, Montréal""}";
    }
}
