/*
 * Builds a user report document from a JSON string and device configuration, signs it, and posts
 * it to the web service. The report data is parsed and trimmed, then mapped with configuration
 * values into a DocumentRUT. Its signature-form concatenation is signed and stored in SI before
 * the document is serialized and sent. Status, service reply, QR data and an error count are
 * gathered into one JSON object and returned as a string.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace MevWebDriver
{
    /// <summary>
    /// Classe responsable pour construire les Documents a envoyer au Web Services MEV
    /// </summary>
    internal class Documents : MevWebServices
    {
        /// <summary>
        /// Construit, signe et envoie le rapport utilisateur (RUT)
        /// </summary>
        /// <param name="p_sReportData">Donnees du rapport en format Json</param>
        /// <param name="pConfigRef">Configuration de l'appareil</param>
        /// <returns>Reponse du Web Service en format Json</returns>
        internal static string UserReport(string p_sReportData, ref Configuration pConfigRef)
        {
            // Passed by ref to SerializeError so it can count each error message it adds; it stays
            // 0 on success.
            int iErrorMsgCount = 0; 
            Newtonsoft.Json.Linq.JObject oJsonReturn = new Newtonsoft.Json.Linq.JObject();

            //Parse document
            dynamic joResultFromHTMLPage = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(p_sReportData);
            // Trimming runs before any field is read, so every value mapped below is already
            // trimmed.
            VeldeRa.Utiles.TrimStringValues(joResultFromHTMLPage);

            // TS, SR and CM depend on the exact string "true": with globalReport "true", TS is "E"
            // and SR is RQDossier; any other value gives "A" and IdDevice. SI starts empty because
            // the signature can only be computed after the other fields are set.
            VeldeRa.DocumentRUT oDocBase = new VeldeRa.DocumentRUT
            {
                RT = pConfigRef.GSTNumber,
                TQ = pConfigRef.QSTNumber,
                UT = joResultFromHTMLPage["userName"],
                NO = joResultFromHTMLPage["lastTransNo"],
                MT = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["lastTransAmount"]),
                DF = joResultFromHTMLPage["lastTransDate"],
                AN = joResultFromHTMLPage["reportYear"],
                SN = joResultFromHTMLPage["transCountTotal"],
                SV = joResultFromHTMLPage["transCountPayment"],
                SS = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["avantTaxes"]),
                SF = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["gstValue"]),
                SP = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["qstValue"]),
                ST = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["apresTaxes"]),
                SA = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["ajustement"]),
                SD = VeldeRa.UtilesFormatterDonnees.FormatterMontant((string)joResultFromHTMLPage["montantDu"]),
                TS = (joResultFromHTMLPage["globalReport"] == "true") ? "E" : "A",
                SR = (joResultFromHTMLPage["globalReport"] == "true") ? pConfigRef.RQDossier : pConfigRef.IdDevice,
                CM = (joResultFromHTMLPage["singleUser"] == "true") ? "Unique" : "Tous",
                IA = pConfigRef.IdDevice,
                IS = pConfigRef.IdSev,
                VR = pConfigRef.Version,
                DC = joResultFromHTMLPage["utilisateurConnectionDate"],
                DR = joResultFromHTMLPage["reportDate"],
                SI = "",
                EM = VeldeRa.Utiles.GetCertificateThumbprint(pConfigRef.SRSCertificateSerialNumber),
                AD = joResultFromHTMLPage["adresse"]
            };

            // Parsing, mapping and signing happen outside the try block, so an exception in these
            // steps reaches the caller instead of the returned JSON.
            string sData = oDocBase.GetDocumentConcateneForSignature();

            byte[] bSignature = VeldeRa.UtilesECDSA.GetSignature(sData, pConfigRef.SRSCertificateSerialNumber);
            // SI must be filled before GetDocumentConcatene is called, so both the sent document
            // and the QR data carry the signature.
            oDocBase.SI = Convert.ToBase64String(bSignature);

            string sJsonDocument = VeldeRa.UtilesJSON.GetJsonDocument(VeldeRa.ValeursPossibles.TypDoc.RUT, oDocBase.GetDocumentConcatene(false));

            try
            {
                // The shared headers are extended with the QST and GST numbers for this request.
                List<KeyValuePair<string, string>> hd = Common.GetHTTPHeaders(ref pConfigRef);
                hd.Add(new KeyValuePair<string, string>("NOTVQ", pConfigRef.QSTNumber));
                hd.Add(new KeyValuePair<string, string>("NOTPS", pConfigRef.GSTNumber));

                VeldeRa.WEBSRM_Response oResponseWEBSRM = VeldeRa.UtilesJSON.DocumentRequest(hd,
                                                                                                         sJsonDocument,
                                                                                                         pConfigRef.SRSCertificateSerialNumber, pConfigRef.TimeoutValue);
                // With a status code of 200, the entry reads "HTTP Status Code : 200".
                string sStatusCode = "HTTP Status Code : " + oResponseWEBSRM.StatusCode.ToString();
                oJsonReturn.Add("StatusCode", sStatusCode);
                
                sStatusCode = "HTTP Status Description : " + oResponseWEBSRM.StatusDescription;
                oJsonReturn.Add("StatusDescription", sStatusCode);
                oJsonReturn.Add("MevWebResponse", oResponseWEBSRM.ResponseJsonWEBSRM);
                // The QR data is built with the true argument, unlike the false argument used for
                // the sent document.
                oJsonReturn.Add("QrCodeData", oDocBase.GetDocumentConcatene(true));
            }
            catch (Exception oException)
            {
                // On failure, only the status and reply entries added before the exception appear
                // in the result, alongside the error message.
                VeldeRa.Utiles.SerializeError(ref iErrorMsgCount, oJsonReturn, oException.Message);
                Log.Error(oException.ToString());
            }
            // Added on both paths, so callers can read the count whether or not the request
            // failed.
            oJsonReturn.Add("ErrorMessageCount", iErrorMsgCount);

            return Newtonsoft.Json.JsonConvert.SerializeObject(oJsonReturn);
        }
    }
}
