using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace VeldeRa
{
    /// <summary>
    /// Outils communs : fuseau horaire, nettoyage du Json reçu, messages d'erreur numérotés et
    /// accès aux certificats du magasin de l'utilisateur courant.
    /// </summary>
    class Utiles
    {
        #region Methods
        /// <summary>
        /// Décalage horaire local en vigueur, ex. "-04:00" (attribut L du certificat).
        /// </summary>
        internal static string GetTimeZoneHeure()
        {
            return FormatterDecalage(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
        }

        /// <summary>
        /// Champ utc d'une transaction : décalage de l'heure normale suivi de "A" quand le fuseau
        /// observe l'heure avancée, sinon "N", ex. "-05:00A".
        /// </summary>
        internal static string GetTimeZoneDaylightStandardTime()
        {
            return GetTimeZoneDaylightStandardTime(TimeZoneInfo.Local);
        }

        /// <summary>
        /// Valeur utc du fuseau du MEV-WEB (heure de l'Est) lorsque celle du poste est différente,
        /// sinon une chaîne vide.
        /// </summary>
        internal static string GetMevTimeZoneIfDifferentFromLocal()
        {
            TimeZoneInfo mev = null;
            foreach (string id in new[] { "Eastern Standard Time", "America/Toronto" })
            {
                try { mev = TimeZoneInfo.FindSystemTimeZoneById(id); break; }
                catch (TimeZoneNotFoundException) { }
            }
            if (mev == null)
                return "";
            string utcMev = GetTimeZoneDaylightStandardTime(mev);
            return utcMev == GetTimeZoneDaylightStandardTime() ? "" : utcMev;
        }

        /// <summary>
        /// Retire les espaces autour de toutes les valeurs texte, à toute profondeur.
        /// </summary>
        internal static void TrimStringValues(JToken token)
        {
            if (token == null)
                return;
            if (token is JValue value)
            {
                if (value.Type == JTokenType.String)
                    value.Value = ((string)value.Value).Trim();
                return;
            }
            foreach (JToken child in token.Children())
                TrimStringValues(child);
        }

        /// <summary>
        /// Ajoute "ErrorMessageN" (N = compteur incrémenté) au Json de retour.
        /// </summary>
        internal static void SerializeError(ref int count, JObject jsonObject, string message)
        {
            ++count;
            jsonObject.Add("ErrorMessage" + count, message);
        }

        /// <summary>
        /// Ajoute un "SrmErrorMessageN" pour chaque erreur de la liste listErr reçue du MEV-WEB.
        /// </summary>
        internal static void SerializeSrmErrors(WEBSRM_Response response, ref int count, JObject jsonObject)
        {
            foreach (string message in UtilesJSON.ParseErrors(response.ResponseJsonWEBSRM))
            {
                ++count;
                jsonObject.Add("SrmErrorMessage" + count, message);
            }
        }

        /// <summary>
        /// Certificat du magasin Personnel de l'utilisateur courant portant ce numéro de série, ou
        /// null.
        /// </summary>
        internal static X509Certificate2 GetCertificate(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return null;
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
                return found.Count > 0 ? found[0] : null;
            }
        }

        /// <summary>
        /// Empreinte (SHA-1, hexadécimal) du certificat, ou une chaîne vide s'il est absent.
        /// </summary>
        internal static string GetCertificateThumbprint(string serialNumber)
        {
            return GetCertificate(serialNumber)?.Thumbprint ?? "";
        }

        /// <summary>
        /// Clé publique RSA du certificat du MEV-WEB, qui chiffre les données du code QR.
        /// </summary>
        internal static RSA GetRSAPublicKeyWEBSRM(string serialNumber)
        {
            X509Certificate2 certificate = GetCertificate(serialNumber);
            if (certificate == null)
                throw new CryptographicException("Certificat du MEV-WEB introuvable : " + serialNumber);
            return certificate.GetRSAPublicKey();
        }

        private static string GetTimeZoneDaylightStandardTime(TimeZoneInfo zone)
        {
            return FormatterDecalage(zone.BaseUtcOffset) + (zone.SupportsDaylightSavingTime ? "A" : "N");
        }

        private static string FormatterDecalage(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString(@"hh\:mm");
        }
        #endregion Methods
    }
}
