namespace VeldeRa
{
    /// <summary>
    /// Contenu de retourTrans : prochain cas d'essai, numéros attribués à la transaction courante
    /// et, pour un lot, son numéro et sa date (null sans lot).
    /// </summary>
    class ResponseTransaction
    {
        internal string ProchainCasEssai { get; set; } = "";
        internal string NoTrans { get; set; } = "";
        internal string PsiNoTrans { get; set; } = "";
        internal string PsiDatTrans { get; set; } = "";
        internal string? NoLot { get; set; }
        internal string? DatLot { get; set; }
    }
}
