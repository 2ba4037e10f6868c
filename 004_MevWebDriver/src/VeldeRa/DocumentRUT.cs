using System.Linq;
using System.Net;

namespace VeldeRa
{
    /// <summary>
    /// Rapport de l'utilisateur (RUT). Chaque champ garde son code à deux lettres; le document
    /// transmis est la suite "CODE=valeur" des champs dans l'ordre ci-dessous, séparés par "&amp;".
    /// </summary>
    class DocumentRUT
    {
        internal string RT { get; set; }  // Numéro de TPS
        internal string TQ { get; set; }  // Numéro de TVQ
        internal string UT { get; set; }  // Utilisateur
        internal string NO { get; set; }  // Numéro de la dernière transaction
        internal string MT { get; set; }  // Montant de la dernière transaction
        internal string DF { get; set; }  // Date de la dernière transaction
        internal string AN { get; set; }  // Année du rapport
        internal string SN { get; set; }  // Nombre total de transactions
        internal string SV { get; set; }  // Nombre de transactions de paiement
        internal string SS { get; set; }  // Avant taxes
        internal string SF { get; set; }  // TPS
        internal string SP { get; set; }  // TVQ
        internal string ST { get; set; }  // Après taxes
        internal string SA { get; set; }  // Ajustement
        internal string SD { get; set; }  // Montant dû
        internal string TS { get; set; }  // Type de sommaire (E : établissement, A : appareil)
        internal string SR { get; set; }  // Référence du sommaire
        internal string CM { get; set; }  // Utilisateurs compris (Unique, Tous)
        internal string IA { get; set; }  // Identifiant de l'appareil
        internal string IS { get; set; }  // Identifiant du SEV
        internal string VR { get; set; }  // Version du SEV
        internal string DC { get; set; }  // Date de connexion de l'utilisateur
        internal string DR { get; set; }  // Date du rapport
        internal string SI { get; set; }  // Signature
        internal string EM { get; set; }  // Empreinte du certificat
        internal string AD { get; set; }  // Adresse

        #region Methods
        /// <summary>
        /// Texte signé : les valeurs de tous les champs sauf la signature, bout à bout.
        /// </summary>
        internal string GetDocumentConcateneForSignature()
        {
            return string.Concat(Champs().Where(c => c.Code != nameof(SI)).Select(c => c.Valeur));
        }

        /// <summary>
        /// Document complet; pCodeQR encode les valeurs pour une adresse (données du code QR).
        /// </summary>
        internal string GetDocumentConcatene(bool pCodeQR)
        {
            return string.Join("&", Champs().Select(c => c.Code + "=" + (pCodeQR ? WebUtility.UrlEncode(c.Valeur ?? "") : c.Valeur)));
        }
        #endregion Methods

        private (string Code, string Valeur)[] Champs()
        {
            return new[]
            {
                (nameof(RT), RT), (nameof(TQ), TQ), (nameof(UT), UT), (nameof(NO), NO), (nameof(MT), MT),
                (nameof(DF), DF), (nameof(AN), AN), (nameof(SN), SN), (nameof(SV), SV), (nameof(SS), SS),
                (nameof(SF), SF), (nameof(SP), SP), (nameof(ST), ST), (nameof(SA), SA), (nameof(SD), SD),
                (nameof(TS), TS), (nameof(SR), SR), (nameof(CM), CM), (nameof(IA), IA), (nameof(IS), IS),
                (nameof(VR), VR), (nameof(DC), DC), (nameof(DR), DR), (nameof(SI), SI), (nameof(EM), EM),
                (nameof(AD), AD)
            };
        }
    }
}
