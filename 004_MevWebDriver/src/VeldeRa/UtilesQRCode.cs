/*
 * Produces QR code content for a transaction. CreateUrlQRCode joins selected fields of a
 * transaction JSON object into one string, encrypts it with an RSA public key looked up by
 * certificate serial number, and builds a URL from the Base64 ciphertext. GetQRCode renders any
 * string, such as that URL, as a bitmap.
 */
using System;
using System.Net;
using System.Text;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Drawing;
using System.Security.Cryptography;

namespace VeldeRa
{
    class UtilesQRCode
    {
        #region Methods
        /// <summary>
        /// Error correction level L is the lowest QR recovery level, so the symbol stays least
        /// dense for a given length.
        /// </summary>
        internal static Image GetQRCode(string Data, int Height, int Width, int Margin)
        {
            BarcodeWriter QRcode = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { ErrorCorrection = ErrorCorrectionLevel.L, Height = Height, Width = Width, Margin = Margin } };

            return new Bitmap(QRcode.Write(Data)); ;
        }

        #endregion Methods

        #region Methods
        /// <summary>
        /// The fields are joined with no separators, so the order of the appends fixes the
        /// plaintext layout. The mont, noTax and signa objects must exist, or indexing into them
        /// throws.
        /// </summary>
        internal static string CreateUrlQRCode(JObject transaction
                                                , string CertificateSerialNumberWebSRM
                                                , string Environment)
        {
            StringBuilder QRCodeBuilder = new StringBuilder();

            // QRC 1.0 segments
            QRCodeBuilder.Append(transaction["emprCertifSEV"]);
            QRCodeBuilder.Append(transaction["datTrans"]);
            QRCodeBuilder.Append(transaction["mont"]["TPS"]);
            QRCodeBuilder.Append(transaction["mont"]["TVQ"]);
            QRCodeBuilder.Append(transaction["mont"]["apresTax"]);
            // When mtdu is absent, apresTax is appended a second time in its place.
            if (transaction["mont"]["mtdu"] != null)
                QRCodeBuilder.Append(transaction["mont"]["mtdu"]);
            else
                QRCodeBuilder.Append(transaction["mont"]["apresTax"]);
            QRCodeBuilder.Append(transaction["noTax"]["noTPS"]);
            QRCodeBuilder.Append(transaction["noTax"]["noTVQ"]);
            QRCodeBuilder.Append(transaction["modImpr"]);
            QRCodeBuilder.Append(transaction["modTrans"]);
            QRCodeBuilder.Append(transaction["signa"]["actu"]);
            QRCodeBuilder.Append(transaction["signa"]["preced"]);

            // QRC 2.0 segments
            string noTrans = (string)transaction["noTrans"];
            // Left-pads with '=' to ten characters, so "4521" becomes "======4521", and longer
            // values are kept whole. noTrans must be present.
            QRCodeBuilder.Append(noTrans.PadLeft(10, '='));

            // Encrypt QR code data using the certificate public key
            var RSA = Utiles.GetRSAPublicKeyWEBSRM(CertificateSerialNumberWebSRM);
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(QRCodeBuilder.ToString());
            // PKCS#1 v1.5 padding limits the plaintext to the key length in bytes minus 11, for
            // example 245 bytes with a 2048-bit key.
            byte[] encryptedBytes = RSA.Encrypt(plainBytes, RSAEncryptionPadding.Pkcs1);
            string encryptedText = Convert.ToBase64String(encryptedBytes);

            // The Base64 text is URL-encoded because it can contain '+', '/' and '='. The
            // environment check ignores case, so "prod" selects the production host and any other
            // value selects the other host.
            return (Environment.ToUpper() == "PROD" ? "https://qr.mev-web.ca?f=" : "https://cnfr.qr.mev-web.ca?f=") + WebUtility.UrlEncode(encryptedText);
        }

        #endregion Methods
    }
}
