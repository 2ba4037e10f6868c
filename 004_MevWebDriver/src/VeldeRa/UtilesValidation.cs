/*
 * Checks header values and certificate attributes against anchored regular expressions before they
 * are sent. Every check goes through Valider, which returns false for null rather than throwing.
 */
using System.Text.RegularExpressions;

namespace VeldeRa
{
    /// <summary>
    /// Validation du format des valeurs d'entête et des attributs du certificat avant leur envoi
    /// au MEV-WEB.
    /// </summary>
    class UtilesValidation
    {
        // Caractères imprimables sans espace.
        private const string Texte = @"[\x21-\x7E]";

        #region Methods
        /// <summary>
        /// This is the only check that ignores case, so "dev" and "Prod" pass as well.
        /// </summary>
        internal static bool ValiderENVIRN(string valeur) => Valider(valeur, "^(DEV|ESSAI|PROD)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// For example, "000.000" passes and "0.000" fails, because each side needs exactly three
        /// digits.
        /// </summary>
        internal static bool ValiderCASESSAI(string valeur) => Valider(valeur, @"^\d{3}\.\d{3}$");
        internal static bool ValiderAPPRLINIT(string valeur) => Valider(valeur, "^(SEV|SEM)$");
        internal static bool ValiderIDAPPRL(string valeur) => Valider(valeur, "^[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}$");
        /// <summary>
        /// Texte allows printable ASCII from 0x21 to 0x7E, so spaces and accented letters fail.
        /// IDSEV allows up to 50 such characters, and the other checks of this kind up to 20.
        /// </summary>
        internal static bool ValiderIDSEV(string valeur) => Valider(valeur, "^" + Texte + "{1,50}$");
        internal static bool ValiderIDVERSI(string valeur) => Valider(valeur, "^" + Texte + "{1,20}$");
        internal static bool ValiderCODCERTIF(string valeur) => Valider(valeur, "^" + Texte + "{1,20}$");
        internal static bool ValiderIDPARTN(string valeur) => Valider(valeur, "^" + Texte + "{1,20}$");
        internal static bool ValiderVERSI(string valeur) => Valider(valeur, "^" + Texte + "{1,20}$");
        internal static bool ValiderVERSIPARN(string valeur) => Valider(valeur, "^" + Texte + "{1,20}$");

        /// <summary>
        /// Champ utc d'une transaction, ex. "-05:00A" (voir Utiles.GetTimeZoneDaylightStandardTime).
        /// </summary>
        internal static bool ValiderUTC(string valeur) => Valider(valeur, @"^[+-]\d{2}:\d{2}[AN]$");

        // Attributs du sujet de la demande de certificat.
        internal static bool ValiderCN(string valeur) => Valider(valeur, "^[^;=]{1,64}$");
        /// <summary>
        /// ";" and "=" are excluded because CsrEcdsaPreparation reads the subject with ";" as the
        /// separator, so such a value would break the subject into extra attributes.
        /// </summary>
        internal static bool ValiderOU(string valeur) => Valider(valeur, "^[^;=]{1,64}$");
        internal static bool ValiderSN(string valeur) => Valider(valeur, "^[^;=]{1,64}$");
        internal static bool ValiderGN(string valeur) => Valider(valeur, "^[^;=]{1,64}$");
        /// <summary>
        /// The offset has no A/N suffix here, unlike ValiderUTC, and it matches the form that
        /// GetTimeZoneHeure returns, for example "-04:00".
        /// </summary>
        internal static bool ValiderL(string valeur) => Valider(valeur, @"^[+-]\d{2}:\d{2}$");
        /// <summary>
        /// Exactly two capital letters, so "QC" passes and "qc" fails.
        /// </summary>
        internal static bool ValiderS(string valeur) => Valider(valeur, "^[A-Z]{2}$");
        internal static bool ValiderC(string valeur) => Valider(valeur, "^[A-Z]{2}$");
        #endregion Methods

        private static bool Valider(string valeur, string motif, RegexOptions options = RegexOptions.None)
        {
            return valeur != null && Regex.IsMatch(valeur, motif, options);
        }
    }
}
