/*
 * Checks one merchant token against the licence server over TLS 1.2, with host and port read from
 * the shared PosReceiver.data settings and the certificate callback taken from LicenseFileCheck.
 * Token, postal code and store id are fixed at construction, and execute opens a new connection on
 * each call, sends one request and reads one reply.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using NLog;
using EFT_RENLAREX;

namespace EFT_LORDATIX.License
{
    /// <summary>
    /// Asks the licence server (licenseUrl:licensePort, TLS 1.2) whether the merchant token is
    /// licensed. The request is "merchanttoken^…^postalcode^…^storeid^…^version^…"; the reply's
    /// third byte is the verdict, as for the licence file check: 2F valid, 3F refused. No token, no
    /// connection or any other answer counts as not licensed.
    /// </summary>
    public class LicenseServerCheck : ILicenseCheck
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string merchantToken;
        private readonly string postalCode;
        private readonly string storeId;

        /// <summary>
        /// With this constructor the token is empty, so execute returns false at once and never
        /// opens a connection.
        /// </summary>
        public LicenseServerCheck() : this("", "", "") { }

        public LicenseServerCheck(string merchantToken, string postalCode, string storeId)
        {
            this.merchantToken = merchantToken;
            this.postalCode = postalCode;
            this.storeId = storeId;
        }

        public bool execute()
        {
            if (string.IsNullOrEmpty(merchantToken))
            {
                Logger.Error("No merchant token, postal code and store id to check with the license server");
                return false;
            }

            try
            {
                string host = PosReceiver.data["licenseUrl"];
                // int.Parse throws on a non-numeric licensePort, and the catch below turns that,
                // like a refused connection, into false.
                using (TcpClient tcpClient = new TcpClient(host, int.Parse(PosReceiver.data["licensePort"])))
                using (SslStream sslStream = new SslStream(tcpClient.GetStream(), false, LicenseFileCheck.validateServerCertificate))
                {
                    // Revocation is not checked, and the configured host name is the name the
                    // server certificate is judged against.
                    sslStream.AuthenticateAsClient(host, null, SslProtocols.Tls12, false);

                    byte[] request = Encoding.UTF8.GetBytes(string.Join("^", "merchanttoken", merchantToken, "postalcode", postalCode, "storeid", storeId, "version", EFTMain.AssemblyVersion));
                    sslStream.Write(request);
                    sslStream.Flush();

                    // A single Read may fill fewer than 72 bytes, so only its returned count is
                    // used, and a reply of two bytes or fewer is refused.
                    byte[] reply = new byte[72];
                    int bytes = sslStream.Read(reply, 0, reply.Length);
                    // For a reply whose bytes start 41 42 2F, bytes is at least 3 and reply[2] is
                    // 0x2F, so the result is valid; 3F or any other third byte gives false.
                    bool valid = bytes > 2 && reply[2] == 0x2F;

                    Logger.Info(valid ? "License server accepted the merchant token" : "License server refused the merchant token (" + (bytes > 2 ? reply[2].ToString("X2") : "no answer") + ")");
                    return valid;
                }
            }
            catch (Exception e)
            {
                Logger.Error("License server check failed: " + e.Message);
                return false;
            }
        }
    }
}
