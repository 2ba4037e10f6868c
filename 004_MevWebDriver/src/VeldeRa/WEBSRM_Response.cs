using System;

namespace VeldeRa
{
    /// <summary>
    /// Réponse d'une requête au MEV-WEB. Quand la requête n'a pas abouti (connexion, délai),
    /// ResponseExceptionWEBSRM contient l'exception et ResponseJsonWEBSRM son message.
    /// </summary>
    class WEBSRM_Response
    {
        internal string ResponseJsonWEBSRM { get; set; }
        internal Exception ResponseExceptionWEBSRM { get; set; }
        /// <summary>Code HTTP, 0 quand aucune réponse n'a été reçue.</summary>
        internal int StatusCode { get; set; }
        internal string StatusDescription { get; set; }
    }
}
