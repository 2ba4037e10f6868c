namespace VeldeRa
{
    /// <summary>
    /// Valeurs permises par le MEV-WEB et adresses de ses services.
    /// </summary>
    static class ValeursPossibles
    {
        /// <summary>
        /// Nature d'une modification (certificat ou utilisateur) : ajout, remplacement ou suppression.
        /// </summary>
        internal static class Modif
        {
            internal const string AJO = "AJO";
            internal const string REM = "REM";
            internal const string SUP = "SUP";
        }

        /// <summary>
        /// Types de document transmis au service document.
        /// </summary>
        internal static class TypDoc
        {
            /// <summary>Rapport de l'utilisateur.</summary>
            internal const string RUT = "RUT";
        }

        /// <summary>
        /// Adresses des services. Valeurs de départ : environnement d'essai; Configuration.SetEnvironment
        /// les remplace (BASEURL puis les adresses *URL).
        /// </summary>
        internal static class UrlMEVWEB
        {
            internal static string UrlBaseMEVWEB { get; set; } = "https://cnfr.api.rq-fo.ca";
            internal static string Enrolement { get; set; } = "https://certificats.cnfr.api.rq-fo.ca/enrolement";
            internal static string Certificats { get; set; } = "https://cnfr.api.rq-fo.ca/certificats";
            internal static string Utilisateurs { get; set; } = "https://cnfr.api.rq-fo.ca/utilisateur";
            internal static string Transactions { get; set; } = "https://cnfr.api.rq-fo.ca/transaction";
            internal static string Document { get; set; } = "https://cnfr.api.rq-fo.ca/document";
        }
    }
}
