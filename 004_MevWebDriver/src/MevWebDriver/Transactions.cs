/*
 * Sends one transaction request to the Web SRM and turns the outcome into a flat JSON reply for
 * the caller. AddTransactions parses the request and fills each batch entry under
 * reqTrans.transLot through ProcessTransaction. It then normalizes the current entry under
 * reqTrans.transActu with ValidateFormat, fills and signs it, builds headers carrying a
 * transmission signature over the collected transaction signatures, and posts the whole document.
 * When the call returns, the reply ends with ErrorMessageCount and SrmErrorMessageCount, and each
 * transport error sits under a numbered key ErrorMessage1, ErrorMessage2 and so on.
 */
using VeldeRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace MevWebDriver
{
    internal class Transactions : MevWebServices
    {
        /// <summary>
        /// Reply keys: the two counts, and the prefix to which the running error number is
        /// appended.
        /// </summary>
        private const string ErrorMessageCount = "ErrorMessageCount";
        private const string SrmErrorMessageCount = "SrmErrorMessageCount";
        private const string ErrorMessage = "ErrorMessage";
        private const string SrmErrorMessage = "SrmErrorMessage";

        /// <summary>
        /// Parsing and the reqTrans lookups sit outside the try. Malformed JSON or a missing
        /// reqTrans object therefore throws to the caller, while failures from header building
        /// onward are caught and reported in the reply.
        /// </summary>
        internal static string AddTransactions(string p_sTransactionData, ref Configuration pConfigRef)
        {
            int errorCount = 0, srmErrorCount = 0;
            JObject jsonObject = new JObject();
            JObject parsedTransactionData = (JObject)JsonConvert.DeserializeObject(p_sTransactionData)!;
            // Trimming runs before anything is formatted or signed, so all signatures cover the
            // trimmed values.
            Utiles.TrimStringValues(parsedTransactionData);
            // A missing transActu yields null, which is handled: the batch is still sent, but the
            // reply then has no signature fields and no QR code URL.
            JObject objectEnAttente = (JObject?)parsedTransactionData["reqTrans"]!["transActu"]!;
            // Accumulates the batch signatures and then the current one as the data covered by the
            // transmission signature. Appending to the null start behaves like appending to empty
            // text.
            string testSignature = null!;

            JArray? transactionEnAttenteArray = (JArray?)parsedTransactionData["reqTrans"]!["transLot"];
            if (transactionEnAttenteArray is not null)
            {
                // Walks the batch from last to first, so signatures are concatenated in reverse
                // array order. For example, entries A, B, C give sigC + sigB + sigA, followed by
                // the current transaction's. Batch entries are filled but never signed here, so an
                // entry without signa.actu contributes nothing.
                for (int i = transactionEnAttenteArray.Count - 1; i >= 0; i--)
                {
                    JObject? objetTransAttente = (JObject?)transactionEnAttenteArray.ElementAt(i);
                    if (objetTransAttente is not null)
                    {                        
                        ProcessTransaction(ref objetTransAttente, ref pConfigRef, false);
                        testSignature += (string?)objetTransAttente["signa"]?["actu"];
                    }
                }
            }

            if (objectEnAttente is not null)
            {
                // Formatting comes before ProcessTransaction, so a signature generated there is
                // computed over the normalized amounts.
                ValidateFormat(ref objectEnAttente);

                // Signs only when signa.actu is empty; a signature supplied by the caller is kept
                // and echoed back in the reply.
                ProcessTransaction(ref objectEnAttente, ref pConfigRef, true);

                jsonObject.Add("signature", objectEnAttente["signa"]?["actu"]);
                jsonObject.Add("datSigna", objectEnAttente["signa"]?["datActu"]);
                jsonObject.Add("datTrans", objectEnAttente["datTrans"]);
                jsonObject.Add("emprCertifSEV", objectEnAttente["emprCertifSEV"]);

                testSignature += (string?)objectEnAttente["signa"]?["actu"];
            }
            try
            {
                // Header for SRM request
                List<KeyValuePair<string, string>> headers = Common.GetHTTPHeaders(ref pConfigRef);
                // SIGNATRANSM signs the authorization code, the device id and the collected
                // signatures, concatenated in that order, with the same certificate used for
                // transaction signatures.
                string signature = Convert.ToBase64String(VeldeRa.UtilesECDSA.GetSignature(pConfigRef.AutorisationCode + pConfigRef.IdDevice + testSignature, pConfigRef.SRSCertificateSerialNumber!));
                headers.Add(new KeyValuePair<string, string>(("NOTPS"), pConfigRef.GSTNumber));
                headers.Add(new KeyValuePair<string, string>(("NOTVQ"), pConfigRef.QSTNumber));
                headers.Add(new KeyValuePair<string, string>(("SIGNATRANSM"), signature));
                headers.Add(new KeyValuePair<string, string>(("EMPRCERTIFTRANSM"), VeldeRa.Utiles.GetCertificateThumbprint(pConfigRef.SRSCertificateSerialNumber!)));

                // JSON for SRM Request
                string jsonString = JsonConvert.SerializeObject(parsedTransactionData);
                // The whole parsed document is sent, including the values ProcessTransaction and
                // ValidateFormat wrote, because those methods changed its nodes in place.
                VeldeRa.WEBSRM_Response webSRMResult = VeldeRa.UtilesJSON.TransactionRequest(headers, jsonString!, pConfigRef.SRSCertificateSerialNumber, pConfigRef.TimeoutValue);

                // Store original request
                string request = JsonConvert.SerializeObject(objectEnAttente);
                // Request stores the current transaction as a JSON string nested inside the reply,
                // not as an object.
                jsonObject.Add("Request", request);

                // Store original response from Web SRM
                jsonObject.Add("OriginalResponse", webSRMResult.ResponseJsonWEBSRM);

                // Status code of the request
                string statusResult = "HTTP Status Code : " + webSRMResult.StatusCode.ToString();
                // The status code and description are added whether or not the call succeeded,
                // each prefixed with a label.
                jsonObject.Add("StatusCode", statusResult);
                statusResult = "HTTP Status Description : " + webSRMResult.StatusDescription;
                jsonObject.Add("StatusDescription", statusResult);

                // Get QRCode URL
                if (objectEnAttente is not null)
                {
                    // The URL is built from the filled current transaction and the Web SRM
                    // certificate serial for the configured environment.
                    var strUrlQRCode = UtilesQRCode.CreateUrlQRCode(objectEnAttente, pConfigRef.CertificateSerialNumberWebSRM!, pConfigRef.Environment);
                    jsonObject.Add("strUrlQRCode", strUrlQRCode);
                }

                // SRM validation errors are counted apart from transport errors. ParseErrors is
                // tried only when the body mentions listErr, and srmErrorCount goes by ref so the
                // serializer can update the count written at the end.
                if(webSRMResult.ResponseJsonWEBSRM is not null && webSRMResult.ResponseJsonWEBSRM.Contains("listErr") && UtilesJSON.ParseErrors(webSRMResult.ResponseJsonWEBSRM).Count > 0)
                {
                    Utiles.SerializeSrmErrors(webSRMResult, ref srmErrorCount, jsonObject);
                }

                // Check for error
                if (webSRMResult.ResponseJsonWEBSRM is not null)
                {
                    // Success requires no exception and none of three marker texts in the body.
                    // Any match sends the response to the classification below, even if listErr
                    // errors were already recorded above.
                    if (webSRMResult.ResponseExceptionWEBSRM is null && !webSRMResult.ResponseJsonWEBSRM.Contains("Error") && !webSRMResult.ResponseJsonWEBSRM.Contains("délai d'attente") && !webSRMResult.ResponseJsonWEBSRM.Contains("Impossible de créer un canal sécurisé SSL/TLS."))
                    {
                        // Result
                        VeldeRa.ResponseTransaction webSRMResponseTrans = VeldeRa.UtilesJSON.ParseResponseTransaction(webSRMResult.ResponseJsonWEBSRM);

                        // Response from Web SRM
                        jsonObject.Add("casEssai", webSRMResponseTrans.ProchainCasEssai);
                        jsonObject.Add("noTrans", webSRMResponseTrans.NoTrans);
                        jsonObject.Add("psiNoTrans", webSRMResponseTrans.PsiNoTrans);
                        jsonObject.Add("psiDatTrans", webSRMResponseTrans.PsiDatTrans);

                        // add server configuration's UTC timezone value if local clock configuration's UTC timezone based on Windows identifier does not match
                        jsonObject.Add("psiUtcIfDifferent", Utiles.GetMevTimeZoneIfDifferentFromLocal());

                        // Batch number and date are added only when the response carries a batch
                        // number.
                        if(webSRMResponseTrans.NoLot is not null)
                        {
                             jsonObject.Add("noLot", webSRMResponseTrans.NoLot);
                             jsonObject.Add("datLot", webSRMResponseTrans.DatLot);
                        }  
                    }
                    else
                    {
                        // Request error
                        Exception? error = webSRMResult.ResponseExceptionWEBSRM;
                        WebException? webException = error as WebException;

                        // Because && binds tighter than ||, this branch takes a SocketException,
                        // any WebException other than a secure channel failure, or a body
                        // containing the timeout text, and reports all three as a timeout.
                        if (error is SocketException || (webException != null && webException.Status != WebExceptionStatus.SecureChannelFailure || webSRMResult.ResponseJsonWEBSRM.Contains("Le délai d'attente de l'opération a expiré.")))
                        {
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            string messageDelaiDAttente = "Problème de communication avec le MEV-WEB. Le délai d'attente de l'opération a expiré.";
                            jsonObject.Add(errorCountLabel, messageDelaiDAttente);
                        }
                        else if (error is JsonReaderException)
                        {
                            // Reached only when the error is not a socket error, not a non-TLS web
                            // error, and the body lacks the timeout text.
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            string messageFormatageNonValide = "Problème de communication avec le MEV-WEB.\nLe formatage du retour n'est pas valide.\n[StatusCode : " + webSRMResult.StatusCode.ToString() + " - " + webSRMResult.StatusDescription + "]";
                            jsonObject.Add(errorCountLabel, messageFormatageNonValide);
                        }
                        else if (error is System.Web.HttpException)
                        {
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            string messageProblemeCommunication = "Problème de communication avec le MEV-WEB.\n" + "[StatusCode : " + webSRMResult.StatusCode.ToString() + " - " + webSRMResult.StatusDescription + "]";
                            jsonObject.Add(errorCountLabel, messageProblemeCommunication);
                        }
                        else if (webException != null && webException.Status == WebExceptionStatus.SecureChannelFailure || webSRMResult.ResponseJsonWEBSRM.Contains("Impossible de créer un canal sécurisé SSL/TLS."))
                        {
                            // Reached for a secure channel failure, or when the body contains the
                            // SSL/TLS failure text and no earlier branch matched.
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            string messageProblemeCertificat = "Problème de certificat pour vous authentifer auprès du MEV-WEB";
                            jsonObject.Add(errorCountLabel, messageProblemeCertificat);
                        }
                        else
                        {
                            // MEVWEB format validation
                            ++errorCount;
                            // Fallback, for example a body containing Error with no exception: the
                            // Web SRM's own text is returned, indented, as the message.
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            var originalResponse = UtilesJSON.IndentJson(webSRMResult.ResponseJsonWEBSRM);
                            // No json to return, just display the messages returned by MEVWEB
                            jsonObject.Add(errorCountLabel, originalResponse);
                        }
                    }
                }
                else
                {
                    // With no body at all, a WebException whose message mentions TLS is reported
                    // as a certificate verification error; every other case is reported as offline
                    // mode.
                    if(webSRMResult.ResponseExceptionWEBSRM is WebException webException)
                    {
                        if(webException.Message.Contains("TLS"))
                        {
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            var messageErreurVerificationCertificatsTLS = "Erreur de vérification des certificats TLS. Veuillez contacter votre détaillant.";
                            jsonObject.Add(errorCountLabel, messageErreurVerificationCertificatsTLS);
                        }
                        else
                        {
                            ++errorCount;
                            var errorCountLabel = $"{ErrorMessage}{errorCount}";
                            // The offline text starts with the unit separator control character,
                            // and the same text is used for non-web exceptions below.
                            var messageOfflineMode = "\u001FMessage informationnel - Mode hors ligne\r\n\r\nAppuyer sur OK pour poursuivre.\r\nAucune autre action n'est nécessaire pour le moment.\r\n\r\nDifficulté temporaire de transmission au MEVWEB lors de la requête transactionnelle : aucune réponse reçue. La transaction sera retransmise automatiquement lorsque la connexion au MEVWEB sera rétablie.";
                            jsonObject.Add(errorCountLabel, messageOfflineMode);
                        }
                    }
                    else
                    {
                        ++errorCount;
                        var errorCountLabel = $"{ErrorMessage}{errorCount}";
                        var messageOfflineMode = "\u001FMessage informationnel - Mode hors ligne\r\n\r\nAppuyer sur OK pour poursuivre.\r\nAucune autre action n'est nécessaire pour le moment.\r\n\r\nDifficulté temporaire de transmission au MEVWEB lors de la requête transactionnelle : aucune réponse reçue. La transaction sera retransmise automatiquement lorsque la connexion au MEVWEB sera rétablie.";
                        jsonObject.Add(errorCountLabel, messageOfflineMode);
                    }
                }
            }
            catch(Exception error)
            {
                // Any exception from signing, header building, the request or response parsing is
                // logged and reported as Identification invalide under the next error number. Keys
                // added before the throw stay in the reply.
                Log.Error(error.ToString());
                ++errorCount;
                var errorCountLabel = $"{ErrorMessage}{errorCount}";
                jsonObject.Add(errorCountLabel, "Identification invalide");
            }

            // Add error message count for MevWeb errors
            jsonObject.Add(ErrorMessageCount, errorCount);

            // Add error message count for SRM errors
            jsonObject.Add(SrmErrorMessageCount, srmErrorCount);

            return JsonConvert.SerializeObject(jsonObject);
        }

        /// <summary>
        /// Fills one transaction in place: the local time zone if it validates, the SEV identity
        /// from configuration, a default transaction date and, when requested and missing, its
        /// signature. SEV must always exist, and mont, noTax and signa must exist when signing. The
        /// ! operators only silence warnings, so a missing object throws.
        /// </summary>
        private static void ProcessTransaction(ref JObject transactionObject, ref Configuration pConfigRef, Boolean pGenerateSignature)
        {
            // utc is overwritten only when the locally computed value passes ValiderUTC; otherwise
            // the caller's value stays.
            if (UtilesValidation.ValiderUTC(Utiles.GetTimeZoneDaylightStandardTime()))
            {
                transactionObject["utc"] = Utiles.GetTimeZoneDaylightStandardTime();
            }

            // Set SEV data
            transactionObject["SEV"]!["idSEV"] = pConfigRef.IdSev;
            // SEV fields always come from configuration and replace any values sent in the
            // request.
            transactionObject["SEV"]!["idVersi"] = pConfigRef.IdVersion;
            transactionObject["SEV"]!["codCertif"] = pConfigRef.CertificationCode;
            transactionObject["SEV"]!["idPartn"] = pConfigRef.IdPartner;
            transactionObject["SEV"]!["versi"] = pConfigRef.Version;
            transactionObject["SEV"]!["versiParn"] = pConfigRef.ParentVersion;

            // Check if datTransaction is empty
            if (string.IsNullOrEmpty((string?)transactionObject["datTrans"]))
            {
                // Done before signing, so a defaulted date becomes part of the signed text.
                transactionObject["datTrans"] = UtilesFormatterDonnees.GetDateHeureFormatté(DateTime.Now);
            }

            // Verify if we need to generate a signature
            if (pGenerateSignature)
                pGenerateSignature = string.IsNullOrEmpty((string?)transactionObject["signa"]?["actu"]);
            
            // Only the current transaction is signed here, and only when signa.actu is empty;
            // batch calls pass false and keep whatever signature they carry.
            if (pGenerateSignature)
            {
                // The signed text is these ten fields joined with no separator in exactly this
                // order, and a missing field adds nothing. Changing the order or adding a
                // separator changes every resulting signature.
                string strSignature = (string?)transactionObject["noTrans"];
                strSignature += (string?)transactionObject["datTrans"];
                strSignature += (string?)transactionObject["mont"]!["TPS"];
                strSignature += (string?)transactionObject["mont"]!["TVQ"];
                strSignature += (string?)transactionObject["mont"]!["apresTax"];
                strSignature += (string?)transactionObject["noTax"]!["noTPS"];
                strSignature += (string?)transactionObject["noTax"]!["noTVQ"];
                strSignature += (string?)transactionObject["modImpr"];
                strSignature += (string?)transactionObject["modTrans"];
                strSignature += (string?)transactionObject["signa"]!["preced"];

                // Signed with the certificate identified by SRSCertificateSerialNumber, and that
                // certificate's thumbprint is written to emprCertifSEV.
                byte[] signer = UtilesECDSA.GetSignature(strSignature, pConfigRef.SRSCertificateSerialNumber!);

                // Add signature to json
                transactionObject["signa"]!["actu"] = Convert.ToBase64String(signer);
                // datActu is read after signing, so it can differ slightly from a datTrans
                // defaulted above.
                transactionObject["signa"]!["datActu"] = UtilesFormatterDonnees.GetDateHeureFormatté(DateTime.Now);
                transactionObject["emprCertifSEV"] = Utiles.GetCertificateThumbprint(pConfigRef.SRSCertificateSerialNumber!);
            }
        }

        /// <summary>
        /// Normalizes the current transaction's numeric text in place before signing. The table
        /// number is formatted when present; the client count and four main amounts always; six
        /// optional amounts only when non-empty; and quantity, unit price and price for every item
        /// and nested preci entry. sectActi and mont must exist.
        /// </summary>
        private static void ValidateFormat(ref JObject transactionObject)
        {
            // Format for fields
            if (transactionObject["sectActi"]!["noTabl"]! is not null)
                transactionObject["sectActi"]!["noTabl"] = UtilesFormatterDonnees.FormatterNoTabl((string?)transactionObject["sectActi"]?["noTabl"])!;

            // The client count and the four main amounts are formatted even when absent, so each
            // then receives the formatter's result for null.
            transactionObject["sectActi"]!["nbClint"] = UtilesFormatterDonnees.FormatterNbClint((string?)transactionObject["sectActi"]?["nbClint"]!)!;
            transactionObject["mont"]!["avantTax"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["avantTax"]!)!;
            transactionObject["mont"]!["TPS"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["TPS"]!)!;
            transactionObject["mont"]!["TVQ"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["TVQ"]!)!;
            transactionObject["mont"]!["apresTax"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["apresTax"]!)!;

            // Optional amounts are skipped when absent or empty, leaving the key untouched rather
            // than adding it.
            if (!string.IsNullOrEmpty((string?)transactionObject["mont"]?["versActu"]))
                transactionObject["mont"]!["versActu"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["versActu"]!)!;
            
            if(!string.IsNullOrEmpty((string?)transactionObject["mont"]?["versAnt"]))
                transactionObject["mont"]!["versAnt"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["versAnt"]!)!;
            
            if(!string.IsNullOrEmpty((string?)transactionObject["mont"]?["sold"]))
                transactionObject["mont"]!["sold"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["sold"]!)!;
            
            if(!string.IsNullOrEmpty((string?)transactionObject["mont"]?["ajus"]))
                transactionObject["mont"]!["ajus"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["ajus"]!)!;
            
            if(!string.IsNullOrEmpty((string?)transactionObject["mont"]?["mtdu"]))
                transactionObject["mont"]!["mtdu"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["mtdu"]!)!;
           
            if (!string.IsNullOrEmpty((string?)transactionObject["mont"]?["pourb"]))
                transactionObject["mont"]!["pourb"] = UtilesFormatterDonnees.FormatterMontant((string?)transactionObject["mont"]?["pourb"]!)!;

            // The as cast leaves items null when the key is missing or not an array, so the loop
            // is skipped.
            JArray? items = transactionObject["items"] as JArray;

            if (items is not null)
            {
                int itemsCount = items.Count;
                if (itemsCount > 0)
                {
                    for (int z = 0; z < itemsCount; z++)
                    {
                        // Each element must be an object or null; any other token makes the cast
                        // throw.
                        JObject? item = (JObject?)items.ElementAt(z);
                        if (item is not null)
                        {
                            // valeur is reused for each field, and an absent key leaves that field
                            // unchanged.
                            string? valeur = (string?)item["qte"];
                            if (valeur is not null)
                                item["qte"] = UtilesFormatterDonnees.FormatterQte(valeur);

                            valeur = (string?)item["unitr"];
                            if (valeur is not null)
                                item["unitr"] = UtilesFormatterDonnees.FormatterMontant(valeur);

                            valeur = (string?)item["prix"];
                            if (valeur is not null)
                                item["prix"] = UtilesFormatterDonnees.FormatterMontant(valeur);

                            // Nested precision lines get the same three formats as their parent
                            // item. Unlike items, preci is cast directly, so a non-array value
                            // throws.
                            JArray? preci = (JArray?)item["preci"];
                            if (preci is not null)
                            {
                                int precisionCount = preci.Count;
                                if (precisionCount > 0)
                                {
                                    for (var y = 0; y < precisionCount; y++)
                                    {
                                        JObject? precision = (JObject?)preci.ElementAt(y);
                                        if (precision is not null)
                                        {
                                            string? valeurPrecision = (string?)precision["qte"];
                                            if (valeurPrecision is not null)
                                                precision["qte"] = UtilesFormatterDonnees.FormatterQte(valeurPrecision);

                                            valeurPrecision = (string?)precision["unitr"];
                                            if (valeurPrecision is not null)
                                                precision["unitr"] = UtilesFormatterDonnees.FormatterMontant(valeurPrecision);

                                            valeurPrecision = (string?)precision["prix"];
                                            if (valeurPrecision is not null)
                                                precision["prix"] = UtilesFormatterDonnees.FormatterMontant(valeurPrecision);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
