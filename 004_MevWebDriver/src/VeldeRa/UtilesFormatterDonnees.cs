using System;
using System.Globalization;

namespace VeldeRa
{
    /// <summary>
    /// Mise au format du MEV-WEB des montants, quantités, champs de la section d'activité et dates.
    /// Une valeur null reste null.
    /// </summary>
    class UtilesFormatterDonnees
    {
        #region Methods
        /// <summary>
        /// Montant signé sur 9 chiffres et 2 décimales, ex. "12.5" donne "+000000012.50".
        /// </summary>
        internal static string FormatterMontant(string valeur)
        {
            return FormatterNombre(valeur, 12);
        }

        /// <summary>
        /// Quantité signée sur 5 chiffres et 2 décimales, ex. "2" donne "+00002.00".
        /// </summary>
        internal static string FormatterQte(string valeur)
        {
            return FormatterNombre(valeur, 8);
        }

        /// <summary>
        /// Numéro de table : au plus 5 caractères.
        /// </summary>
        internal static string FormatterNoTabl(string valeur)
        {
            if (valeur == null)
                return null;
            valeur = valeur.Trim();
            return valeur.Length > 5 ? valeur.Substring(0, 5) : valeur;
        }

        /// <summary>
        /// Nombre de clients sur 3 chiffres, ex. "4" donne "004".
        /// </summary>
        internal static string FormatterNbClint(string valeur)
        {
            if (string.IsNullOrWhiteSpace(valeur))
                return valeur;
            return int.Parse(valeur.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString("000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date et heure au format AAAAMMJJhhmmss.
        /// </summary>
        internal static string GetDateHeureFormatté(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
        #endregion Methods

        private static string FormatterNombre(string valeur, int largeur)
        {
            if (string.IsNullOrWhiteSpace(valeur))
                return valeur;
            decimal nombre = decimal.Parse(valeur.Trim().Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            return (nombre < 0 ? "-" : "+") + Math.Abs(nombre).ToString("0.00", CultureInfo.InvariantCulture).PadLeft(largeur, '0');
        }
    }
}
