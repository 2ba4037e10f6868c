/*
 * Requests, replaces and deletes the device's ECDSA signing certificate through a remote
 * certificate service, and reports on the one installed in the current user's personal store.
 * Create and replace share one flow. A CNG key pair is made under the configured certificate name,
 * and CertificateCreation turns the configuration's subject fields into a PEM-style CSR. The
 * request goes out through UtilesJSON, and on success the returned certificate is joined to that
 * key and stored along with the service's own certificate. The changing operations write serial
 * numbers, and a device id when one comes back, into the ref Configuration. GetDates and
 * IsCertificatePresent find the stored certificate again by the serial number saved there.
 */
using VeldeRa;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MevWebDriver
{
    
    
    
    /// <summary>
    /// Every member shown is static, so callers use the class without an instance, and the empty
    /// constructor holds no state.
    /// </summary>
    internal class Certificate : MevWebServices
    {
        /// <descriptions>Message count for JObject</descriptions>
        private const string ErrorMessageCount = "ErrorMessageCount";
        /// <summary>
        /// These constants are the JSON keys under which CreateCertificate and ReplaceCertificate
        /// append their two counters just before serializing.
        /// </summary>
        private const string SrmErrorMessageCount = "SrmErrorMessageCount";

        /// <summary>
        /// Contructor for Certificate class
        /// </summary>
        internal Certificate()
        {
        }

        /// <summary>
        /// Creation of a ECDSA certificate
        /// </summary>
        /// <param name="pConfigRef">The <see cref="Configuration"/> object</param>
        internal static string CreateCertificate(ref Configuration pConfigRef)
        {
            // Both counters start at zero and are passed by ref to the Utiles serializers, so
            // their final values reflect every error entry written into jsonResponse.
            int errorMessageCount = 0;
            int srmErrorMessageCount = 0;
            JObject jsonResponse = new JObject();

            try
            {
                UtilesECDSA.KeyPairCreation(pConfigRef.CertificateName, true);
                
                // The CSR is built after the key exists, because CertificateCreation hands
                // CertificateName to the ECDSA CSR routine.
                string body = CertificateCreation(ref pConfigRef);

                // AJO carries the new CSR with no serial, while ReplaceCertificate sends REM with
                // the current serial and DeleteCertificate sends SUP with no CSR.
                string jsonBody = UtilesJSON.GetJsonCertificate(ValeursPossibles.Modif.AJO, body, null);
                WEBSRM_Response webSrmResponse = UtilesJSON.CertificatesRequest(Common.GetHTTPHeaders(ref pConfigRef), jsonBody, pConfigRef.TimeoutValue);

                // A service-side error list ("listErr") takes precedence, so none of the
                // certificate handling below runs when the response contains one.
                if (webSrmResponse.ResponseJsonWEBSRM.Contains("listErr")){
                    Utiles.SerializeSrmErrors(webSrmResponse, ref srmErrorMessageCount, jsonResponse);
                }
                else{
                
                    if (webSrmResponse.ResponseExceptionWEBSRM == null)
                    {
                        ResponseCertificats rc = UtilesJSON.ParseResponseCertificates(webSrmResponse.ResponseJsonWEBSRM);

                        /*Si on obtient un IAPPRL différent de celui fournit par le programme d'installation
                        c'est peut-être que l'on a eu le premier enregistrement :
                        il faut mettre à jour dans l'ini.config
                        */
                        if (rc.IdApprl.Length > 0)
                        {
                            // Because pConfigRef is passed by ref, the caller sees the device id
                            // returned by the service and can save it.
                            pConfigRef.IdDevice = rc.IdApprl;
                            // Return or display IdApprl in the message JSON
                            jsonResponse.Add("IDAPPRL", rc.IdApprl);
                        }else{
                            // Falls back to the configured device id, so a successful create
                            // always reports an IDAPPRL key.
                            jsonResponse.Add("IDAPPRL", pConfigRef.IdDevice);
                        }

                        jsonResponse.Add("casEssai", rc.ProchainCasEssai);

                        // certificat 1 : SRS
                        X509Certificate2 cert1 = new X509Certificate2(
                            Convert.FromBase64String(rc.Certificat.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Replace(Environment.NewLine, "")),
                            "",
                            X509KeyStorageFlags.PersistKeySet
                        )
                        {
                            // The PEM armor and line breaks are stripped to leave the base64 DER
                            // that Convert.FromBase64String expects, and malformed text throws
                            // into the catch below.
                            FriendlyName = pConfigRef.SRSCertificateFriendlyName + "-" + pConfigRef.CertificateName,
                        };
                        System.Security.Cryptography.ECDsaCng key = new System.Security.Cryptography.ECDsaCng(System.Security.Cryptography.CngKey.Open(pConfigRef.CertificateName));

                        //1- Récupère le certificat pour signer le CFE
                        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        var certWithPrivateKey = cert1.CopyWithPrivateKey(key);
                        certWithPrivateKey.FriendlyName = pConfigRef.SRSCertificateFriendlyName + "-" + pConfigRef.CertificateName;
                        store.Add(certWithPrivateKey);
                        // This serial is the handle that GetDates, IsCertificatePresent,
                        // ReplaceCertificate and DeleteCertificate later pass to
                        // Utiles.GetCertificate.
                        pConfigRef.SRSCertificateSerialNumber = certWithPrivateKey.SerialNumber;
                        jsonResponse.Add("SRS_CERTIFICATE_SERIAL_NUMBER", certWithPrivateKey.SerialNumber);

                        //certificat 3 : certificat Web SRM
                        X509Certificate2 cert3 = new X509Certificate2(
                            Convert.FromBase64String(rc.CertificatMEVWEB
                                .Replace("-----BEGIN CERTIFICATE-----", "")
                                .Replace("-----END CERTIFICATE-----", "")
                                .Replace(Environment.NewLine, "")),
                            "",
                            X509KeyStorageFlags.PersistKeySet)
                        {FriendlyName = "Certificat MEVWEB"};

                        // The service certificate is stored without a private key, and its serial
                        // is kept separately from the SRS one.
                        store.Add(cert3);
                        pConfigRef.CertificateSerialNumberWebSRM = cert3.SerialNumber;
                        jsonResponse.Add("CERTIFICATE_SERIAL_NUMBER_WEB_SRM", cert3.SerialNumber);

                        // RESULT holds the device id and the two certificates' text forms, each
                        // separated by CRLF.
                        string result = "";
                        result +=
                        pConfigRef.IdDevice + "\r\n" +
                         cert1?.ToString() +"\r\n" +
                         cert3?.ToString();

                        jsonResponse.Add("RESULT", result);

                        store.Close();
                    }else{
                        Utiles.SerializeError(ref errorMessageCount, jsonResponse, webSrmResponse.ResponseJsonWEBSRM);
                    }
                }
            }
            catch (Exception exception)
            {
                Utiles.SerializeError(ref errorMessageCount, jsonResponse, exception.Message);
                Log.Error(exception.ToString());
            }

            // Add the error and warning messages counters
            jsonResponse.Add(ErrorMessageCount, errorMessageCount);
            // Both counters are appended on every path, including success with both at zero, after
            // any entries the serializers added.
            jsonResponse.Add(SrmErrorMessageCount, srmErrorMessageCount);

            return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResponse);
        }

        /// <summary>
        /// Replace the ECDSA certificate
        /// </summary>
        /// <param name="pConfigRef">The <see cref="Configuration"/> object</param>
        internal static string ReplaceCertificate(ref Configuration pConfigRef)
        {
            int errorMessageCount = 0;
            int srmErrorMessageCount = 0;
            JObject jsonResponse = new JObject();

            try
            {

                UtilesECDSA.KeyPairCreation(pConfigRef.CertificateName, false);

                //// 1- Préparer le PKCS#10 à envoyer dans le <cfe.csrCert>
                string body = CertificateCreation(ref pConfigRef);

                // 2- Envoyer la requête de décommissionnement du certificat à valider
                string jsonBody = UtilesJSON.GetJsonCertificate(ValeursPossibles.Modif.REM, body, pConfigRef.SRSCertificateSerialNumber);

                // Http header
                var header = Common.GetHTTPHeaders(ref pConfigRef);

                // Unlike CreateCertificate, this overload also receives the operation code and the
                // current serial number.
                WEBSRM_Response webSrmResponse = UtilesJSON.CertificatesRequest(ValeursPossibles.Modif.REM, header, jsonBody, pConfigRef.SRSCertificateSerialNumber, pConfigRef.TimeoutValue);

                if (webSrmResponse.ResponseJsonWEBSRM != null && webSrmResponse.ResponseJsonWEBSRM.Contains("listErr")){
                    Utiles.SerializeSrmErrors(webSrmResponse, ref srmErrorMessageCount, jsonResponse);
                }
                else{

                    if (webSrmResponse.ResponseJsonWEBSRM != null){
                        if (webSrmResponse.ResponseExceptionWEBSRM == null && 
                            !webSrmResponse.ResponseJsonWEBSRM.Contains("Error") && 
                            !webSrmResponse.ResponseJsonWEBSRM.Contains("délai d'attente")  && 
                            !webSrmResponse.ResponseJsonWEBSRM.Contains("La connexion sous-jacente a été fermée")
                        ){
                            string OldCertificatSerialNumber = pConfigRef.SRSCertificateSerialNumber;

                            //3- Parser la réponse
                            ResponseCertificats rc = UtilesJSON.ParseResponseCertificates(webSrmResponse.ResponseJsonWEBSRM);
                            //Si on obtient un IAPPRL différent de celui fournit par le programme d'installation
                            //c'est peut-être que l'on a eu le premier enregistrement :
                            //il faut mettre à jour dans I'ini.config
                            if (rc.IdApprl.Length > 0) {
                                // Unlike CreateCertificate, no IDAPPRL key is added when the
                                // response carries an empty device id.
                                pConfigRef.IdDevice = rc.IdApprl;
                                // Return or display IdApprl in the message JSON
                                jsonResponse.Add("IDAPPRL", rc.IdApprl);
                            }

                            jsonResponse.Add("casEssai", rc.ProchainCasEssai);

                            // certificat 1 : SRS
                            X509Certificate2 cert1 = new X509Certificate2(
                                Convert.FromBase64String(rc.Certificat.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Replace(Environment.NewLine, "")),
                                "",
                                X509KeyStorageFlags.PersistKeySet
                            ){
                                // Apart from the friendly name, the certificate handling matches
                                // CreateCertificate, including the key-match requirement of
                                // CopyWithPrivateKey.
                                FriendlyName = pConfigRef.SRSCertificateFriendlyName + "-" + (pConfigRef.CertificateName),
                            };
                            System.Security.Cryptography.ECDsaCng key = new System.Security.Cryptography.ECDsaCng(System.Security.Cryptography.CngKey.Open(pConfigRef.CertificateName));

                            //1- Récupère le certificat pour signer le CFE
                            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                            store.Open(OpenFlags.ReadWrite);
                            var certWithPrivateKey = cert1.CopyWithPrivateKey(key);
                            certWithPrivateKey.FriendlyName = pConfigRef.SRSCertificateFriendlyName + "-" + (pConfigRef.CertificateName);
                            store.Add(certWithPrivateKey);
                            // From here on the configuration points at the new certificate, and
                            // GetDates reports its validity period.
                            pConfigRef.SRSCertificateSerialNumber = certWithPrivateKey.SerialNumber;
                            jsonResponse.Add("SRS_CERTIFICATE_SERIAL_NUMBER", certWithPrivateKey.SerialNumber);


                            //certificat 3 : certificat Web SRM
                            X509Certificate2 cert3 = new X509Certificate2(
                                Convert.FromBase64String(rc.CertificatMEVWEB
                                    .Replace("-----BEGIN CERTIFICATE-----", "")
                                    .Replace("-----END CERTIFICATE-----", "")
                                    .Replace(Environment.NewLine, "")),
                                "",
                                X509KeyStorageFlags.PersistKeySet)
                            {FriendlyName = "Certificat MEVWEB"};

                            store.Add(cert3);
                            pConfigRef.CertificateSerialNumberWebSRM = cert3.SerialNumber;
                            jsonResponse.Add("CERTIFICATE_SERIAL_NUMBER_WEB_SRM", cert3.SerialNumber);

                            string result = "";
                            result +=
                            pConfigRef.IdDevice + "\r\n" +
                             cert1?.ToString() +"\r\n" +
                             cert3?.ToString();

                            jsonResponse.Add("RESULT", result);

                            // 5 - Supérieur - Supprimer l'ancien certificat
                            store.Remove(Utiles.GetCertificate(OldCertificatSerialNumber));
                            
                            // The previous certificate is removed just above, only after the new
                            // one has been added, so the new certificate is already in place when
                            // the old one goes.
                            store.Close();
                            store.Close();
                        }else{
                            Utiles.SerializeError(ref errorMessageCount, jsonResponse, webSrmResponse.ResponseJsonWEBSRM);
                        }
                    }
                    else{
                        // This covers a request that produced no response text at all. The message
                        // is both serialized and logged.
                        string messageError = "Erreur de transmission au MEVWEB lors de la requête certificat : aucune réponse reçue. Veuillez réessayer plus tard.";
                        Utiles.SerializeError(ref errorMessageCount, jsonResponse, messageError);
                        Log.Error(messageError);
                    }
                }
            }
            catch (Exception exception)
            {
                Utiles.SerializeError(ref errorMessageCount, jsonResponse, exception.Message);
                Log.Error(exception.ToString());
            }

            // Add the error and warning messages counters
            jsonResponse.Add(ErrorMessageCount, errorMessageCount);
            jsonResponse.Add(SrmErrorMessageCount, srmErrorMessageCount);

            return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResponse);
        }
        
        /// <summary>
        /// Delete the ECDSA certificate
        /// </summary>
        /// <param name="pConfigRef">The <see cref="Configuration"/> object</param>
        internal static string DeleteCertificate(ref Configuration pConfigRef)
        {
            int errorMessageCount = 0;
            int srmErrorMessageCount = 0;
            JObject jsonResponse = new JObject();

            try
            {
                // Call json API
                string jsonBody = UtilesJSON.GetJsonCertificate(ValeursPossibles.Modif.SUP, null, pConfigRef.SRSCertificateSerialNumber);

                // Http header
                var header = Common.GetHTTPHeaders(ref pConfigRef);

                // SUP sends no CSR, only the serial of the certificate being withdrawn.
                WEBSRM_Response webSrmResponse = UtilesJSON.CertificatesRequest(ValeursPossibles.Modif.SUP, header, jsonBody, pConfigRef.SRSCertificateSerialNumber, pConfigRef.TimeoutValue);

                //Print HTTP Status Code and Description
                string result = "HTTP Status Code : " + webSrmResponse.StatusCode + "\r\n";
                // RESULT is filled with the HTTP status before the error checks, so it appears in
                // the output even when the service rejects the request.
                result += "HTTP Status Description : " + webSrmResponse.StatusDescription + "\r\n";
                jsonResponse.Add("RESULT", result);

                if (webSrmResponse.ResponseJsonWEBSRM.Contains("listErr")){ 
                    Utiles.SerializeSrmErrors(webSrmResponse, ref srmErrorMessageCount, jsonResponse);
                }
                else{
                    // Uses the same success test as ReplaceCertificate, so the local certificate
                    // is removed only after the service accepts the deletion.
                    if (webSrmResponse.ResponseExceptionWEBSRM == null && !webSrmResponse.ResponseJsonWEBSRM.Contains("Error") && !webSrmResponse.ResponseJsonWEBSRM.Contains("délai d'attente") && !webSrmResponse.ResponseJsonWEBSRM.Contains("La connexion sous-jacente a été fermée")){
                        //5- Supérieur - Supprimer le certificat
                        var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(Utiles.GetCertificate(pConfigRef.SRSCertificateSerialNumber));
                        store.Close();

                        // Clears the serial so the configuration no longer refers to the removed
                        // certificate.
                        pConfigRef.SRSCertificateSerialNumber = "";

                        //Parse the response
                        ResponseCertificats rc = UtilesJSON.ParseResponseCertificates(webSrmResponse.ResponseJsonWEBSRM);
                        // casEssai is added only when parsing yields an object.
                        if (rc != null){
                            jsonResponse.Add("casEssai", rc.ProchainCasEssai);
                        }
                    }else{
                        Utiles.SerializeError(ref errorMessageCount, jsonResponse, webSrmResponse.ResponseJsonWEBSRM);
                    }
                }
            }
            catch (Exception exception)
            {
                Utiles.SerializeError(ref errorMessageCount, jsonResponse, exception.Message);
                Log.Error(exception.ToString());
            }
            // Unlike create and replace, no counter keys are appended, so the output holds RESULT
            // plus whatever the parse or the serializers added.
            return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResponse);
        }

        /// <summary>
        /// Gets the date started and the date ended of the active ECDSA certificate
        /// </summary>
        /// <param name="p_Configuration">The <see cref="Configuration"/> object</param>
        internal static string GetDates(ref Configuration p_Configuration)
        {
            JObject jsonResponse = new JObject();
            // The lookup uses the serial saved by a create or replace. If nothing is found, the
            // method returns an empty JSON object "{}".
            X509Certificate2 certificate = Utiles.GetCertificate(p_Configuration.SRSCertificateSerialNumber);

            if (certificate != null){
                DateTime notBefore = certificate.NotBefore;
                DateTime notAfter = certificate.NotAfter;

                string formattedNotBefore = UtilesFormatterDonnees.GetDateHeureFormatté(notBefore);
                string formattedNotAfter = UtilesFormatterDonnees.GetDateHeureFormatté(notAfter);

                // Convert.ToInt32 rounds the fractional day count to the nearest integer, with
                // ties going to even. For example, 30.6 days gives 31 and 10.5 gives 10. An
                // expired certificate gives a negative number.
                int remainingDays = Convert.ToInt32((certificate.NotAfter - DateTime.Now).TotalDays);
                string stringRemainingDays = remainingDays.ToString();

                // Return or display formattedNotBefore and formattedNotAfter
                jsonResponse.Add("START_DATE", formattedNotBefore);
                jsonResponse.Add("END_DATE", formattedNotAfter);
                jsonResponse.Add("DAYS_REMAINING", stringRemainingDays);
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(jsonResponse);
        }
        
        /// <summary>
        /// Reports whether Utiles.GetCertificate finds a certificate for the configured SRS serial
        /// number, without checking its dates.
        /// </summary>
        internal static bool IsCertificatePresent(ref Configuration p_Configuration)
        {
            // Check if the certificate is present in store
            X509Certificate2 certificate = Utiles.GetCertificate(p_Configuration.SRSCertificateSerialNumber);

            if (certificate != null)
                return true;
            else
                return false;
        }

        //3- Préparer le PKCS#10 à envoyer dans le <cfe.csrCert>
        private static string CertificateCreation(ref Configuration pConfigRef) {
            // Each configuration field is trimmed before validation and use, so every one of them
            // must be non-null here.
            string owner = pConfigRef.OwnerId.Trim();
            var organisation = pConfigRef.Organisation.Trim();
            var organisationUnit = pConfigRef.OrganisationUnit.Trim();
            var certificateName = pConfigRef.CertificateName.Trim();
            var rqID = pConfigRef.RQDossier.Trim();
            var localityTimeZone = pConfigRef.LocalityTimeZone.Trim();
            var province = pConfigRef.Province.Trim();
            var country = pConfigRef.Country.Trim();

            //Validate all entries
            UtilesValidation.ValiderCN(owner);
            // The validators run before the subject is built. If one throws, the caller's catch
            // turns the exception into an error entry, but by then the caller has already created
            // the key pair.
            UtilesValidation.ValiderOU(organisationUnit);
            UtilesValidation.ValiderSN(certificateName);
            UtilesValidation.ValiderGN(rqID);
            UtilesValidation.ValiderL(localityTimeZone);
            UtilesValidation.ValiderS(province);
            UtilesValidation.ValiderC(country);

            // Create certificate request
            StringBuilder sb = new StringBuilder();
            // The order is CN, O, SN, OU, GN, L, S, C, separated by semicolons. For example,
            // values a through h in field order give "CN=a;O=b;SN=c;OU=d;GN=e;L=f;S=g;C=h".
            sb.AppendFormat("CN={0};O={1};SN={2};OU={3};GN={4};L={5};S={6};C={7}",
                 owner,
                 organisation,
                 certificateName,
                 organisationUnit,
                 rqID,
                 localityTimeZone,
                 province,
                 country);

            // The untrimmed CertificateName selects the key, while the trimmed copy goes into the
            // SN attribute.
            string csr = UtilesECDSA.CsrEcdsaPreparation(sb.ToString(), pConfigRef.CertificateName);

            // The CSR's line breaks are removed, and "\\" + "n" adds a backslash followed by the
            // letter n, not a real line break, between the armor lines and the single-line body.
            return "-----"+"BEGIN CERTIFICATE REQUEST"+"-----"+"\\" + "n" + csr.Replace(Environment.NewLine, "") + "\\" + "n" + "-----"+"END CERTIFICATE REQUEST"+"-----";
        }
    }
}
