/*
 * Holds the identity, certification and environment settings of a device as string fields, loaded
 * from and written back to flat JSON documents through Newtonsoft.Json. SetupConfig and
 * GetSetupConfig handle the identity document, and SetEnvironment and GetEnvironment handle the
 * environment document. SetEnvironment also pushes the base URL and the per-endpoint URLs into the
 * shared static VeldeRa.ValeursPossibles.UrlMEVWEB table, so every object that reads that table
 * sees the last environment applied. The two load methods are independent, and each one changes
 * only the properties its document covers.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MevWebDriver
{
    public class Configuration
    {
        private string m_sOwnerId = "";//MEV
        private string m_sOrganisation = "";//OU=MEV-0000-0006.17
        private string m_sCertificateName = "";//CN de CertificateName
        private string m_sRQDossier = "";//GN=Montreal
        private string m_sOrganisationUnit = "";//OU=MEV-0000-0006.17
        /// <summary>
        /// Computed once when the object is built, so the value reflects the time zone offset at
        /// construction time rather than at serialization time.
        /// </summary>
        private string m_sLocalityTimeZone = VeldeRa.Utiles.GetTimeZoneHeure();//L=-04:00
        private string m_sProvince = "QC";//S=QC
        private string m_sCountry = "CA";//C=CA
        private string m_sQSTNumber = "";//NO_TVQ=12345678
        private string m_sGSTNumber = "";//NO_TPS=AB12345678
        private string m_sIdPartner = "";//IDPARTN=MEV-0000-0006
        private string m_sIdSev = "";//IDSEV=MEV-0000-0006.17.0x0000000000000000.00
        private string m_sIdVersion = "";//IDVERSI=16
        private string m_sVersion = "";//VERSI=8.6.1
        private string m_sParentVersion = "";//VERSIPARN=8.6.1
        private string m_sCertificationCode = "";//CODCERTIF=<code de certification>
        private string m_sAutorisationCode = "";//CODAUTORIS=<code d'autorisation>
        /// <summary>
        /// Default used until SetupConfig reads a TIMEOUT key, which that method requires.
        /// </summary>
        private int m_iTimeoutValue = 5000; //TIMEOUT=5000
        private string m_sEnvironment = "DEV";//ENVIRN=DEV
        private string m_sTestCase = "000.000";//CASESSAI=000.000
        private string m_sInitiatorDevice = "SEV";//APPRLINIT=SEV
        private string m_sIdDevice = "0000-0000-0000";//IDAPPRL=0000-0000-0000
        /// <summary>
        /// Default base address kept in the field only; the static URL table is not filled from it
        /// until SetEnvironment receives a BASEURL key.
        /// </summary>
        private string m_sBaseURL = "https://cnfr.api.rq-fo.ca";
        private string m_sSRSCertificatUserFriendlyName = "The secret key 1";//SRSCERTIFUSERFRNDLYNAME=The secret key 1
        private string m_sCertificateSerialNumberSRS = "";//SRSSERIALNUMBER
        private string m_sCertificateSerialNumberWebSRM = "";//MEVWEBSERIALNUMBER

        public string OwnerId { get => m_sOwnerId; set => m_sOwnerId = value; }
        public string Organisation { get => m_sOrganisation; set => m_sOrganisation = value; }
        public string OrganisationUnit { get => m_sOrganisationUnit; set => m_sOrganisationUnit = value; }
        public string CertificateName { get => m_sCertificateName; set => m_sCertificateName = value; }
        public string RQDossier { get => m_sRQDossier; set => m_sRQDossier = value; }
        public string LocalityTimeZone { get => m_sLocalityTimeZone; set => m_sLocalityTimeZone = VeldeRa.Utiles.GetTimeZoneHeure(); }
        /// <summary>
        /// Province and Country have no setters, so the QC and CA defaults are what GetSetupConfig
        /// always emits for S and C.
        /// </summary>
        public string Province { get => m_sProvince; }
        public string Country { get => m_sCountry; }
        public string GSTNumber { get => m_sGSTNumber; set => m_sGSTNumber = value; }
        public string QSTNumber { get => m_sQSTNumber; set => m_sQSTNumber = value; }
        public string IdPartner { get => m_sIdPartner; set => m_sIdPartner = value; }
        public string IdSev { get => m_sIdSev; set => m_sIdSev = value; }
        public string IdVersion { get => m_sIdVersion; set => m_sIdVersion = value; }
        public string Version { get => m_sVersion; set => m_sVersion = value; }
        public string ParentVersion { get => m_sParentVersion; set => m_sParentVersion = value; }
        public string CertificationCode { get => m_sCertificationCode; set => m_sCertificationCode = value; }
        public string AutorisationCode { get => m_sAutorisationCode; set => m_sAutorisationCode = value; }
        public int TimeoutValue { get => m_iTimeoutValue; set => m_iTimeoutValue = value; }
        public string Environment { get => m_sEnvironment; set => m_sEnvironment = value; }
        public string TestCase { get => m_sTestCase; set => m_sTestCase = value; }
        public string InitiatorDevice { get => m_sInitiatorDevice; set => m_sInitiatorDevice = value; }
        public string IdDevice { get => m_sIdDevice; set => m_sIdDevice = value; }
        public string SRSCertificateFriendlyName { get => m_sSRSCertificatUserFriendlyName; set => m_sSRSCertificatUserFriendlyName = value; }
        public string SRSCertificateSerialNumber { get => m_sCertificateSerialNumberSRS; set => m_sCertificateSerialNumberSRS = value; }
        public string CertificateSerialNumberWebSRM { get => m_sCertificateSerialNumberWebSRM; set => m_sCertificateSerialNumberWebSRM = value; }
        public string BaseURL { get => m_sBaseURL; set => m_sBaseURL = value; }

        /// <summary>
        /// Setup de la configuration.
        /// </summary>
        /// <param name="p_sConfigDoc">Document de configuration.</param>
        /// <returns>Si succès, retourne true.</returns>
        public bool SetupConfig(String p_sConfigDoc)
        {
            // Never set to false, so the method returns true whenever it returns at all; malformed
            // input surfaces as an exception instead.
            bool blnRetour = true;
            // The cast throws InvalidCastException if the top-level JSON value is not an object,
            // for example an array.
            var jsonSetup = (JObject)JsonConvert.DeserializeObject(p_sConfigDoc);

            // A missing key yields a null JToken, and the string cast turns it into null, so
            // absent keys overwrite the defaults with null rather than keeping them.
            OwnerId = (string)jsonSetup["CN"];
            Organisation = (string)jsonSetup["O"];
            OrganisationUnit = (string)jsonSetup["OU"];
            CertificateName = (string)jsonSetup["SN"];
            RQDossier = (string)jsonSetup["GN"];
            GSTNumber = (string)jsonSetup["NO_TPS"];
            QSTNumber = (string)jsonSetup["NO_TVQ"];
            IdPartner = (string)jsonSetup["IDPARTN"];
            IdSev = (string)jsonSetup["IDSEV"];
            IdVersion = (string)jsonSetup["IDVERSI"];
            Version = (string)jsonSetup["VERSI"];
            ParentVersion = (string)jsonSetup["VERSIPARN"];
            CertificationCode = (string)jsonSetup["CODCERTIF"];
            // Derived from O rather than read from JSON: with O = "MEV-0000-0006.17", splitting on
            // '-' gives MEV, 0000 and 0006.17, skipping the first gives "0000-0006.17". A null O
            // or one without a dash gives an empty string.
            AutorisationCode = string.Join("-", Organisation?.Split('-')?.Skip(1) ?? Array.Empty<string>());
            // Unlike the string keys, a missing or non-numeric TIMEOUT makes this explicit int
            // conversion throw, so the key is effectively required.
            TimeoutValue = (int)jsonSetup["TIMEOUT"];


            return blnRetour;
        }

        /// <summary>
        /// Retourne la configuration.
        /// </summary>
        /// <returns>Document Json en string.</returns>
        public String GetSetupConfig()
        {
            // The output also carries L, S and C, which SetupConfig ignores, while
            // AutorisationCode is left out because SetupConfig recomputes it from O.
            var p_jsonConfig = new JObject();

            p_jsonConfig.Add("CN", OwnerId);
            p_jsonConfig.Add("O", Organisation);
            p_jsonConfig.Add("OU", OrganisationUnit);
            p_jsonConfig.Add("SN", CertificateName);
            p_jsonConfig.Add("GN", RQDossier);
            p_jsonConfig.Add("L", LocalityTimeZone);
            p_jsonConfig.Add("S", Province);
            p_jsonConfig.Add("C", Country);
            p_jsonConfig.Add("NO_TPS", GSTNumber);
            p_jsonConfig.Add("NO_TVQ", QSTNumber);
            p_jsonConfig.Add("IDPARTN", IdPartner);
            p_jsonConfig.Add("IDSEV", IdSev);
            p_jsonConfig.Add("IDVERSI", IdVersion);
            p_jsonConfig.Add("VERSI", Version);
            p_jsonConfig.Add("VERSIPARN", ParentVersion);
            p_jsonConfig.Add("CODCERTIF", CertificationCode);
            // Added as a JSON integer, so feeding this document back to SetupConfig passes the int
            // conversion.
            p_jsonConfig.Add("TIMEOUT", TimeoutValue);

            return JsonConvert.SerializeObject(p_jsonConfig);
        }

        /// <summary>
        /// Setup de l'environnement.
        /// </summary>
        /// <param name="p_sEnvironment">Document de l'environnement.</param>
        /// <returns>Si succès, retourne true.</returns>
        public bool SetEnvironment(String p_sEnvironment)
        {
            // Unlike SetupConfig, each key here only overwrites its property when present and
            // non-empty, so a partial document keeps earlier or default values.
            var jsonEnvironment = (JObject)JsonConvert.DeserializeObject(p_sEnvironment);

            string sValue = (string)jsonEnvironment["ENVIRN"];
            if (!string.IsNullOrEmpty(sValue))
                Environment = sValue;

            sValue = (string)jsonEnvironment["CASESSAI"];
            if (!string.IsNullOrEmpty(sValue))
                TestCase = sValue;

            sValue = (string)jsonEnvironment["APPRLINIT"];
            if (!string.IsNullOrEmpty(sValue))
                InitiatorDevice = sValue;

            sValue = (string)jsonEnvironment["IDAPPRL"];
            if (!string.IsNullOrEmpty(sValue))
                IdDevice = sValue;

            sValue = (string)jsonEnvironment["SRSSERIALNUMBER"];
            if (!string.IsNullOrEmpty(sValue))
                SRSCertificateSerialNumber = sValue;

            sValue = (string)jsonEnvironment["MEVWEBSERIALNUMBER"];
            if (!string.IsNullOrEmpty(sValue))
                CertificateSerialNumberWebSRM = sValue;

            // The base URL is processed before the explicit endpoint keys below, so any of those
            // keys overrides the address derived here.
            sValue = (string)jsonEnvironment["BASEURL"];
            if (!string.IsNullOrEmpty(sValue))
            {
                BaseURL = sValue;  //URL: cnfr.api.rq-fo.ca ou api.rq-fo.ca
                VeldeRa.ValeursPossibles.UrlMEVWEB.UrlBaseMEVWEB = BaseURL;
                VeldeRa.ValeursPossibles.UrlMEVWEB.Enrolement = BaseURL.Insert(BaseURL.IndexOf("//", StringComparison.Ordinal) + 2, "certificats.") + "/enrolement"; //URL: certificats.cnfr.api.rq-fo.ca/enrolement ou certificats.api.rq-fo.ca/enrolement
                // The remaining endpoints are plain path suffixes on the unchanged base, so a
                // trailing slash in BASEURL would produce a double slash.
                VeldeRa.ValeursPossibles.UrlMEVWEB.Certificats = BaseURL + "/certificats";
                VeldeRa.ValeursPossibles.UrlMEVWEB.Utilisateurs = BaseURL + "/utilisateur";
                VeldeRa.ValeursPossibles.UrlMEVWEB.Transactions = BaseURL + "/transaction";
                VeldeRa.ValeursPossibles.UrlMEVWEB.Document = BaseURL + "/document";
            }
            // Each of these keys writes straight into the shared static table without touching
            // BaseURL, so GetEnvironment cannot report them.
            sValue = (string)jsonEnvironment["ENROLEMENTURL"];
            if (!string.IsNullOrEmpty(sValue))
                VeldeRa.ValeursPossibles.UrlMEVWEB.Enrolement = sValue;
            sValue = (string)jsonEnvironment["CERTIFICATSURL"];
            if (!string.IsNullOrEmpty(sValue))
                VeldeRa.ValeursPossibles.UrlMEVWEB.Certificats = sValue;
            sValue = (string)jsonEnvironment["UTILISATEURSURL"];
            if (!string.IsNullOrEmpty(sValue))
                VeldeRa.ValeursPossibles.UrlMEVWEB.Utilisateurs = sValue;
            sValue = (string)jsonEnvironment["TRANSACTIONSURL"];
            if (!string.IsNullOrEmpty(sValue))
                VeldeRa.ValeursPossibles.UrlMEVWEB.Transactions = sValue;
            sValue = (string)jsonEnvironment["DOCUMENTURL"];
            if (!string.IsNullOrEmpty(sValue))
                VeldeRa.ValeursPossibles.UrlMEVWEB.Document = sValue;

            // Always true; a non-object document throws at the cast above instead.
            return true;
        }

        /// <summary>
        /// Retourne l'environnement.
        /// </summary>
        /// <returns>Document Json en string.</returns>
        public String GetEnvironment()
        {
            // Only the values held in properties are emitted, so a document produced here and
            // passed back to SetEnvironment rebuilds every endpoint from BASEURL and drops any
            // earlier per-endpoint overrides.
            var p_jsonConfig = new JObject();

            p_jsonConfig.Add("ENVIRN", Environment);
            p_jsonConfig.Add("CASESSAI", TestCase);
            p_jsonConfig.Add("APPRLINIT", InitiatorDevice);
            p_jsonConfig.Add("IDAPPRL", IdDevice);
            p_jsonConfig.Add("SRSSERIALNUMBER", SRSCertificateSerialNumber);
            p_jsonConfig.Add("MEVWEBSERIALNUMBER", CertificateSerialNumberWebSRM);
            p_jsonConfig.Add("BASEURL", BaseURL);


            return JsonConvert.SerializeObject(p_jsonConfig);
        }
    }
}
