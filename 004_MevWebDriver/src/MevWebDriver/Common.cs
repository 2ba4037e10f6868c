/*
 * Builds the list of HTTP header name/value pairs for outgoing requests from a Configuration
 * object. The JSON content type is always sent. Each other header is included only when its
 * matching VeldeRa.UtilesValidation check accepts the configured value, so invalid or unset
 * settings are left out silently rather than reported.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace MevWebDriver
{
    class Common : MevWebServices
    {
        #region Methods
        /// <summary>
        /// Returns a new list on every call, with the content type first and then the optional
        /// headers in the order checked below. The configuration is passed by reference but is only
        /// read, never reassigned.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GetHTTPHeaders(ref Configuration pConfigRef)
        {
            List<KeyValuePair<string, string>> HTTPRequestsheaders = new List<KeyValuePair<string, string>>();

            // This pair is added unconditionally, so the list is never empty; when no setting is
            // valid it holds only this pair.
            HTTPRequestsheaders.Add(new KeyValuePair<string, string>("CONTENT-TYPE", "application/json"));
            // Each block pairs one Configuration property with one validator and one header name.
            // A value that fails its check drops only that header, and a new header needs another
            // block like this.
            if (VeldeRa.UtilesValidation.ValiderENVIRN(pConfigRef.Environment))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("ENVIRN", pConfigRef.Environment));
            }
            if (VeldeRa.UtilesValidation.ValiderCASESSAI(pConfigRef.TestCase))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("CASESSAI", pConfigRef.TestCase));
            }
            if (VeldeRa.UtilesValidation.ValiderAPPRLINIT(pConfigRef.InitiatorDevice))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("APPRLINIT", pConfigRef.InitiatorDevice));
            }
            if (VeldeRa.UtilesValidation.ValiderIDAPPRL(pConfigRef.IdDevice))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("IDAPPRL", pConfigRef.IdDevice));
            }
            if (VeldeRa.UtilesValidation.ValiderIDSEV(pConfigRef.IdSev))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("IDSEV", pConfigRef.IdSev));
            }
            if (VeldeRa.UtilesValidation.ValiderIDVERSI(pConfigRef.IdVersion))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("IDVERSI", pConfigRef.IdVersion));
            }
            if (VeldeRa.UtilesValidation.ValiderCODCERTIF(pConfigRef.CertificationCode))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("CODCERTIF", pConfigRef.CertificationCode));
            }
            if (VeldeRa.UtilesValidation.ValiderIDPARTN(pConfigRef.IdPartner))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("IDPARTN", pConfigRef.IdPartner));
            }
            if (VeldeRa.UtilesValidation.ValiderVERSI(pConfigRef.Version))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("VERSI", pConfigRef.Version));
            }
            if (VeldeRa.UtilesValidation.ValiderVERSIPARN(pConfigRef.ParentVersion))
            {
                HTTPRequestsheaders.Add(new KeyValuePair<string, string>("VERSIPARN", pConfigRef.ParentVersion));
            }

            // Each header name appears at most once, because every block runs once.
            return HTTPRequestsheaders;
        }
        #endregion Methods
    }
}
