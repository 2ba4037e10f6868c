using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace VeldeRa
{
    /// <summary>
    /// Clé ECDSA P-256 de l'appareil et signatures. La clé est une clé CNG persistante nommée
    /// d'après CertificateName : Certificate.cs la rouvre (CngKey.Open) pour la lier au certificat
    /// reçu du MEV-WEB, qui sert ensuite à signer.
    /// </summary>
    class UtilesECDSA
    {
        #region Methods
        /// <summary>
        /// Crée la paire de clés nommée pKeyName. pNouvelleCle (enrôlement) remplace une clé
        /// existante de ce nom; sinon (remplacement du certificat) une clé existante est gardée.
        /// </summary>
        internal static void KeyPairCreation(string pKeyName, bool pNouvelleCle)
        {
            if (CngKey.Exists(pKeyName))
            {
                if (!pNouvelleCle)
                    return;
                CngKey.Open(pKeyName).Delete();
            }
            using (CngKey.Create(CngAlgorithm.ECDsaP256, pKeyName, new CngKeyCreationParameters { KeyUsage = CngKeyUsages.Signing }))
            {
            }
        }

        /// <summary>
        /// Demande de certificat PKCS#10 (base64, sans en-tête PEM) signée par la clé pKeyName.
        /// pSubject sépare ses attributs par ";" (CN=..;O=..;SN=..;OU=..;GN=..;L=..;S=..;C=..).
        /// </summary>
        internal static string CsrEcdsaPreparation(string pSubject, string pKeyName)
        {
            using (var key = new ECDsaCng(CngKey.Open(pKeyName)))
            {
                var request = new CertificateRequest(new X500DistinguishedName(pSubject, X500DistinguishedNameFlags.UseSemicolons), key, HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
                return Convert.ToBase64String(request.CreateSigningRequest());
            }
        }

        /// <summary>
        /// Signature ECDSA SHA-256 (format IEEE P1363, 64 octets) du texte UTF-8, par la clé privée du
        /// certificat pCertificateSerialNumber.
        /// </summary>
        internal static byte[] GetSignature(string pData, string pCertificateSerialNumber)
        {
            X509Certificate2 certificate = Utiles.GetCertificate(pCertificateSerialNumber);
            if (certificate == null)
                throw new CryptographicException("Certificat de l'appareil introuvable : " + pCertificateSerialNumber);
            using (ECDsa key = certificate.GetECDsaPrivateKey())
            {
                if (key == null)
                    throw new CryptographicException("Le certificat " + pCertificateSerialNumber + " n'a pas de clé privée ECDSA.");
                return key.SignData(Encoding.UTF8.GetBytes(pData), HashAlgorithmName.SHA256);
            }
        }
        #endregion Methods
    }
}
