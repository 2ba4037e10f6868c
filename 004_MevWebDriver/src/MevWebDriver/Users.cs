/*
 * Sends a user request for the USERNAME found in a JSON record, using the given operation and the
 * configured GST and QST numbers, and returns the outcome as a JSON string. Once a response
 * arrives, its HTTP status code and description come first. After them come SRM error entries, or
 * the test case and tax numbers, or a plain error message. Every path ends with the two error
 * counts.
 */
using VeldeRa;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Resources;
using static Newtonsoft.Json.JsonConvert;
using System.Diagnostics.CodeAnalysis;
using RestSharp;
using System.Runtime.CompilerServices;
using System.Web;

namespace MevWebDriver
{
    internal class Users : MevWebServices
    {

        //----------------- WebService ManageUser ----------------------
        internal static string ManageUser(string p_sUserData, string sOperation, ref Configuration pConfigRef)
        {

            // errorCount is incremented by SerializeError, while srmErrorCount is incremented by
            // SerializeSrmErrors for errors listed by the SRM, so callers can tell the two kinds
            // apart.
            var errorCount = 0;
            var srmErrorCount = 0;

            JObject result = new JObject();

            dynamic userData = (JObject)DeserializeObject(p_sUserData);
            VeldeRa.Utiles.TrimStringValues(userData);
            // If the record deserializes to null, nothing is sent and the result holds only the
            // two counts, both zero.
            if (userData != null)
            {

                string userName = userData["USERNAME"];
                // A missing or empty username sends no request and adds one error instead.
                if (!string.IsNullOrEmpty(userName))
                {
                    string userJson = UtilesJSON.GetJsonUser(sOperation, userName, pConfigRef.GSTNumber, pConfigRef.QSTNumber);
                    try
                    {
                        // The headers are built from the configuration passed by ref. An exception
                        // thrown here or while parsing the response is caught below and counted as
                        // an error.
                        WEBSRM_Response response = UtilesJSON.UserRequest(Common.GetHTTPHeaders(ref pConfigRef), userJson, pConfigRef.SRSCertificateSerialNumber, pConfigRef.TimeoutValue);

                        var statusText = "HTTP Status Code : " + response.StatusCode.ToString();
                        result.Add("StatusCode", statusText);
                        statusText = "HTTP Status Description : " + response.StatusDescription;
                        result.Add("StatusDescription", statusText);

                        // This is a substring test on the raw response text, so any body
                        // containing listErr is treated as an SRM error list, even if an exception
                        // is also set.
                        if (response.ResponseJsonWEBSRM != null && response.ResponseJsonWEBSRM.Contains("listErr"))
                        {
                            Utiles.SerializeSrmErrors(response, ref srmErrorCount, result);
                        }
                        else if (response.ResponseJsonWEBSRM != null)
                        {
                            // When a body is present and an exception is also set, the raw body is
                            // recorded as the error message.
                            if (response.ResponseExceptionWEBSRM == null)
                            {
                                ResponseUtilisateur userResponse = UtilesJSON.ParseResponseUtilisateur(response.ResponseJsonWEBSRM);
                                result.Add("casEssai", userResponse.ProchainCasEssai);
                                result.Add("GST_NO", userResponse.NoTPS);
                                result.Add("QST_NO", userResponse.NoTVQ);
                            }
                            else
                            {
                                Utiles.SerializeError(ref errorCount, result, response.ResponseJsonWEBSRM);
                            }
                        }
                        else
                        {
                            string message = "Erreur de transmission au MEVWEB lors de la requête utilisateur : aucune réponse reçue. Veuillez réessayer plus tard.";
                            Utiles.SerializeError(ref errorCount, result, message);
                            Log.Error(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utiles.SerializeError(ref errorCount, result, ex.Message);
                        Log.Error(ex.ToString());
                    }

                }
                else
                {
                    string sMessage = "Nom d'usager invalide";
                    Utiles.SerializeError(ref errorCount, result, sMessage);
                    Log.Error(sMessage);
                }
            }

            // Both counts are added on every path, including null input.
            result.Add("ErrorMessageCount", errorCount);
            result.Add("SrmErrorMessageCount", srmErrorCount);

            string sResult = SerializeObject(result);
            return sResult;
        }


    }
}
