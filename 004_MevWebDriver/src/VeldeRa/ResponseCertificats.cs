namespace VeldeRa
{
    /// <summary>
    /// Contenu de retourCertif : identifiant de l'appareil, prochain cas d'essai et certificats
    /// (PEM) de l'appareil et du MEV-WEB.
    /// </summary>
    class ResponseCertificats
    {
        internal string IdApprl { get; set; } = "";
        internal string ProchainCasEssai { get; set; } = "";
        internal string Certificat { get; set; } = "";
        internal string CertificatMEVWEB { get; set; } = "";
    }
}
