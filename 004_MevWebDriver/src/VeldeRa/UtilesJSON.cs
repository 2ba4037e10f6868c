using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace VeldeRa
{
    /// <summary>
    /// Documents Json échangés avec le MEV-WEB (reqCertif, reqUtil, reqDoc et leurs retours) et
    /// envoi des requêtes HTTP POST.
    /// </summary>
    class UtilesJSON
    {
        #region Certificates
        /// <summary>
        /// {"reqCertif":{"modif":..,"csr":..,"noSerie":..}}; csr et noSerie seulement s'ils sont
        /// fournis.
        /// </summary>
        internal static string GetJsonCertificate(string pModif, string pCsr, string pSerialNumber)
        {
            var reqCertif = new JObject { ["modif"] = pModif };
            if (pCsr != null)
                // Certificate.CertificateCreation écrit les sauts de ligne du PEM sous forme "\n".
                reqCertif["csr"] = pCsr.Replace("\\n", "\n");
            if (pSerialNumber != null)
                reqCertif["noSerie"] = pSerialNumber;
            return new JObject { ["reqCertif"] = reqCertif }.ToString(Formatting.None);
        }

        /// <summary>
        /// Enrôlement (ajout) : service d'enrôlement, sans certificat client.
        /// </summary>
        internal static WEBSRM_Response CertificatesRequest(List<KeyValuePair<string, string>> pHeaders, string pJson, int pTimeout)
        {
            return CertificatesRequest(ValeursPossibles.Modif.AJO, pHeaders, pJson, null, pTimeout);
        }

        /// <summary>
        /// Ajout au service d'enrôlement; remplacement et suppression au service des certificats,
        /// authentifiés par le certificat pSerialNumber.
        /// </summary>
        internal static WEBSRM_Response CertificatesRequest(string pModif, List<KeyValuePair<string, string>> pHeaders, string pJson, string pSerialNumber, int pTimeout)
        {
            if (pModif == ValeursPossibles.Modif.AJO)
                return SendJson(ValeursPossibles.UrlMEVWEB.Enrolement, pHeaders, pJson, null, pTimeout);
            return SendJson(ValeursPossibles.UrlMEVWEB.Certificats, pHeaders, pJson, pSerialNumber, pTimeout);
        }

        /// <summary>
        /// Lit retourCertif; null si le document n'en contient pas.
        /// </summary>
        internal static ResponseCertificats ParseResponseCertificates(string pJson)
        {
            JToken retour = JObject.Parse(pJson)["retourCertif"];
            if (retour == null)
                return null;
            return new ResponseCertificats
            {
                IdApprl = (string)retour["idApprl"] ?? "",
                ProchainCasEssai = (string)retour["casEssai"] ?? "",
                Certificat = (string)retour["certif"] ?? "",
                CertificatMEVWEB = (string)retour["certifPSI"] ?? ""
            };
        }
        #endregion Certificates

        #region Users
        /// <summary>
        /// {"reqUtil":{"modif":..,"nomUtil":..,"noTax":{"noTPS":..,"noTVQ":..}}}
        /// </summary>
        internal static string GetJsonUser(string pModif, string pNomUtil, string pNoTPS, string pNoTVQ)
        {
            var reqUtil = new JObject
            {
                ["modif"] = pModif,
                ["nomUtil"] = pNomUtil,
                ["noTax"] = new JObject { ["noTPS"] = pNoTPS, ["noTVQ"] = pNoTVQ }
            };
            return new JObject { ["reqUtil"] = reqUtil }.ToString(Formatting.None);
        }

        internal static WEBSRM_Response UserRequest(List<KeyValuePair<string, string>> pHeaders, string pJson, string pSerialNumber, int pTimeout)
        {
            return SendJson(ValeursPossibles.UrlMEVWEB.Utilisateurs, pHeaders, pJson, pSerialNumber, pTimeout);
        }

        internal static ResponseUtilisateur ParseResponseUtilisateur(string pJson)
        {
            JToken retour = JObject.Parse(pJson)["retourUtil"];
            return new ResponseUtilisateur
            {
                ProchainCasEssai = (string)retour?["casEssai"] ?? "",
                NoTPS = (string)retour?["noTax"]?["noTPS"] ?? "",
                NoTVQ = (string)retour?["noTax"]?["noTVQ"] ?? ""
            };
        }
        #endregion Users

        #region Transactions
        internal static WEBSRM_Response TransactionRequest(List<KeyValuePair<string, string>> pHeaders, string pJson, string pSerialNumber, int pTimeout)
        {
            return SendJson(ValeursPossibles.UrlMEVWEB.Transactions, pHeaders, pJson, pSerialNumber, pTimeout);
        }

        /// <summary>
        /// Lit retourTrans : retourTransActu pour la transaction courante, retourTransLot pour le lot.
        /// </summary>
        internal static ResponseTransaction ParseResponseTransaction(string pJson)
        {
            JToken retour = JObject.Parse(pJson)["retourTrans"];
            JToken actu = retour?["retourTransActu"];
            JToken lot = retour?["retourTransLot"];
            return new ResponseTransaction
            {
                ProchainCasEssai = (string)retour?["casEssai"] ?? "",
                NoTrans = (string)actu?["noTrans"] ?? "",
                PsiNoTrans = (string)actu?["psiNoTrans"] ?? "",
                PsiDatTrans = (string)actu?["psiDatTrans"] ?? "",
                NoLot = (string)lot?["noLot"],
                DatLot = (string)lot?["datLot"]
            };
        }
        #endregion Transactions

        #region Document
        /// <summary>
        /// {"reqDoc":{"typDoc":..,"doc":..}}
        /// </summary>
        internal static string GetJsonDocument(string pTypDoc, string pDoc)
        {
            return new JObject { ["reqDoc"] = new JObject { ["typDoc"] = pTypDoc, ["doc"] = pDoc } }.ToString(Formatting.None);
        }

        internal static WEBSRM_Response DocumentRequest(List<KeyValuePair<string, string>> pHeaders, string pJson, string pSerialNumber, int pTimeout)
        {
            return SendJson(ValeursPossibles.UrlMEVWEB.Document, pHeaders, pJson, pSerialNumber, pTimeout);
        }
        #endregion Document

        #region Errors
        /// <summary>
        /// Messages des erreurs de toutes les listes listErr du document, sous la forme
        /// "[codRetour] id : mess" (suivi du noTrans s'il est donné).
        /// </summary>
        internal static List<string> ParseErrors(string pJson)
        {
            return JToken.Parse(pJson).SelectTokens("$..listErr[*]").Select(err =>
            {
                string message = "[" + (string)err["codRetour"] + "] " + (string)err["id"] + " : " + (string)err["mess"];
                string noTrans = (string)err["noTrans"];
                return string.IsNullOrEmpty(noTrans) ? message : message + " (noTrans " + noTrans + ")";
            }).ToList();
        }
        #endregion Errors

        #region Utils
        /// <summary>
        /// Json indenté pour l'affichage; un texte qui n'est pas du Json est rendu tel quel.
        /// </summary>
        internal static string IndentJson(string pJson)
        {
            try
            {
                return JToken.Parse(pJson).ToString(Formatting.Indented);
            }
            catch (JsonReaderException)
            {
                return pJson;
            }
        }

        /// <summary>
        /// POST du Json avec les entêtes donnés. Le certificat pSerialNumber, s'il est dans le
        /// magasin, authentifie le poste (TLS client). Sans réponse (connexion refusée, délai
        /// pTimeout en ms dépassé), l'exception et son message sont rendus dans la réponse.
        /// </summary>
        private static WEBSRM_Response SendJson(string pUrl, List<KeyValuePair<string, string>> pHeaders, string pJson, string pSerialNumber, int pTimeout)
        {
            var responseWEBSRM = new WEBSRM_Response();
            try
            {
                var client = new RestClient(pUrl) { Timeout = pTimeout };
                X509Certificate2 certificate = Utiles.GetCertificate(pSerialNumber);
                if (certificate != null)
                    client.ClientCertificates = new X509CertificateCollection { certificate };

                var request = new RestRequest(Method.POST);
                foreach (KeyValuePair<string, string> header in pHeaders)
                    request.AddHeader(header.Key, header.Value);
                request.AddParameter("application/json", pJson, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                responseWEBSRM.StatusCode = (int)response.StatusCode;
                responseWEBSRM.StatusDescription = response.StatusDescription;
                responseWEBSRM.ResponseExceptionWEBSRM = response.ErrorException;
                responseWEBSRM.ResponseJsonWEBSRM = response.ErrorException != null ? response.ErrorMessage : response.Content;
            }
            catch (Exception exception)
            {
                responseWEBSRM.ResponseExceptionWEBSRM = exception;
            }
            return responseWEBSRM;
        }
        #endregion Utils
    }
}
