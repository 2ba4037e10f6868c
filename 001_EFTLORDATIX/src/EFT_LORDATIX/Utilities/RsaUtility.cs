using System;
using System.Security.Cryptography;
using System.Text;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Encrypts the licence state files ("util", "lcr") with the embedded public key and reads them
    /// back with the embedded private key (CSP key blobs in Properties.Resources). Any key or
    /// content problem throws, so callers treat the file as invalid.
    /// </summary>
    public class RsaUtility
    {
        private static RsaUtility instance;

        private RsaUtility() { }

        public static RsaUtility getInstance()
        {
            if (instance == null) instance = new RsaUtility();
            return instance;
        }

        public string encryptFileContent(string content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(Properties.Resources._public);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(content), false));
            }
        }

        public string decryptFileContent(string content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(Properties.Resources._private);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(content.Trim()), false));
            }
        }
    }
}
