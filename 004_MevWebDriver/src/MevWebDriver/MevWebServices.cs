/*
 * Exposes the driver's operations as plain string and bool calls that carry JSON text, each
 * forwarding to a static helper along with the one Configuration object the instance owns. The
 * constructor must run first: it starts the shared logger and creates that configuration. The
 * configuration, certificate, user, transaction and report calls then read it and, since it is
 * passed by ref, may replace it. GenerateQR is the only call that ignores the configuration; it
 * turns a JSON request into a base64 bitmap wrapped in a JSON reply.
 */
using MevWebDriver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace MevWebDriver
{
    public class MevWebServices
    {
        /// <summary>
        /// Helpers receive this field by ref, so a helper that assigns its parameter replaces the
        /// configuration used by all later calls on this instance.
        /// </summary>
        private Configuration m_Configuration = null;

        public MevWebServices()
        {
            // Init builds the logger only on the first call in the process. Later instances share
            // it, and the enable flag set through any instance applies to all of them.
            MevWebLogManager.Init();
            m_Configuration = new Configuration();
        }

        public void SetLoggingEnabled(bool enabled)
        {
            MevWebLogManager.SetEnabled(enabled);
        }

        public string HelloWorld()
        {
            return "Hello C++"; // To Test with C++
        }

        public bool SetupConfiguration(string p_sConfigDoc)
        {
            return m_Configuration.SetupConfig(p_sConfigDoc);
        }

        public string GetConfiguration()
        {
            return m_Configuration.GetSetupConfig();
        }

        public bool SetEnvironment(string p_sEnvironment)
        {
            return m_Configuration.SetEnvironment(p_sEnvironment);
        }

        public string GetEnvironment()
        {
            return m_Configuration.GetEnvironment();
        }

        public string CreateMevWebCertificate()
        {
            return Certificate.CreateCertificate(ref m_Configuration);
        }

        public string ReplaceMevWebCertificate()
        {
            return Certificate.ReplaceCertificate(ref m_Configuration);
        }

        public string DeleteMevWebCertificate()
        {
            return Certificate.DeleteCertificate(ref m_Configuration);
        }

        public string GetCertificateDates()
        {
            return Certificate.GetDates(ref m_Configuration);
        }

        public bool IsCertificatePresent()
        {
            return Certificate.IsCertificatePresent(ref m_Configuration);
        }

        public string AddUser(string p_sUserData)
        {
            // Adding and deleting share ManageUser and differ only in the AJO or SUP modification
            // code passed.
            return Users.ManageUser(p_sUserData, VeldeRa.ValeursPossibles.Modif.AJO, ref m_Configuration);
        }

        public string DeleteUser(string p_sUserData)
        {
            return Users.ManageUser(p_sUserData, VeldeRa.ValeursPossibles.Modif.SUP, ref m_Configuration);
        }

        public string AddTransactions(string p_sTransactionData )
        {
            return Transactions.AddTransactions(p_sTransactionData, ref m_Configuration);
        }

        public string UserReport(string p_sReportData)
        {
            return Documents.UserReport(p_sReportData, ref m_Configuration);
        }

        /// <summary>
        /// Returns a reference to the field itself, so a caller that assigns through it swaps the
        /// configuration this instance uses.
        /// </summary>
        public ref Configuration GetConfigurationClass()
        {
            return ref m_Configuration;
        }

        public string GenerateQR(string json)
        {
            var result = new JObject();
            try
            {
                // Malformed JSON, or a root that is not an object, is reported as ErrorMessage1.
                var parsedJson = (JObject?)JsonConvert.DeserializeObject(json);
                // When the input deserializes to null, such as the text null, no key is added and
                // the reply is an empty JSON object.
                if (parsedJson is not null)
                {
                    string? qrString = (string?)parsedJson["data"];
                    // Missing size keys fall back to height 200, width 200 and margin 0. A value
                    // that is not an integer makes int.Parse throw and is reported as
                    // ErrorMessage1. Example: {"data":"abc","width":"300"} asks GetQRCode for
                    // height 200, width 300, margin 0.
                    int height = int.Parse((string?)parsedJson["height"] ?? "200");
                    int width = int.Parse((string?)parsedJson["width"] ?? "200");
                    int margin = int.Parse((string?)parsedJson["margin"] ?? "0");
                    
                    var bitmap = new System.Drawing.Bitmap(VeldeRa.UtilesQRCode.GetQRCode(qrString!, height, width, margin));
                    var memoryBitmap = new System.IO.MemoryStream();
                    bitmap.Save(memoryBitmap, System.Drawing.Imaging.ImageFormat.Bmp);
                    // The image is saved as BMP into memory, and the whole buffer is
                    // base64-encoded under the QR key.
                    result.Add("QR", Convert.ToBase64String(memoryBitmap.ToArray()));
                }
            }
            catch (Exception ex)
            {
                result.Add("ErrorMessage1", ex.Message);
            }
            return JsonConvert.SerializeObject(result);
        }
    }
}
