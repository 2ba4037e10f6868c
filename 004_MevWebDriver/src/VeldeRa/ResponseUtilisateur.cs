namespace VeldeRa
{
    /// <summary>
    /// Contenu de retourUtil : prochain cas d'essai et numéros de TPS et de TVQ.
    /// </summary>
    class ResponseUtilisateur
    {
        internal string ProchainCasEssai { get; set; } = "";
        internal string NoTPS { get; set; } = "";
        internal string NoTVQ { get; set; } = "";
    }
}
