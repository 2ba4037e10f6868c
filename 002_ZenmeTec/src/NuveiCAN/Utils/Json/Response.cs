/*
 * Holds a card service reply as deserialized by Newtonsoft.Json, which matches keys
 * case-insensitively by default, so "retref" fills RetRef. Every scalar arrives as text that
 * callers must parse, and members absent from the JSON stay null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZenmeTec.NuveiCAN.Utils.Json
{
    public class Response
    {
        public string Token { get; set; }

        /// <summary>
        /// Expiry and Expiration are distinct members, and so are Signature here and in EmvTagData;
        /// each is bound to its own JSON key.
        /// </summary>
        public string Expiry { get; set; }
        public string Name { get; set; }

        public string Signature { get; set; }

        public string BatchId { get; set; }
        public string RetRef { get; set; }
        public string AvsResp { get; set; }
        public string RespProc { get; set; }
        public string Amount { get; set; }
        public string RespText { get; set; }
        public string AuthCode { get; set; }
        public string RespCode { get; set; }
        public string MerchId { get; set; }
        public string CvvResp { get; set; }
        public string RespStat { get; set; }
        public string TokenExpired { get; set; }
        public string SessionKey { get; set; }
        public string Expiration { get; set; }
        public string Connected { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string HostBatch { get; set; }
        public string RefundTotal { get; set; }
        public string ChargeTotal { get; set; }
        public string HostStat { get; set; }
        public string EntryMode { get; set; }
        public string BinType { get; set; }
        public string Account { get; set; }
        public EmvTagData EmvTagData { get; set; }
        /// <summary>
        /// Newtonsoft fills this IList with a List&lt;Txns&gt;, and it stays null when the reply
        /// has no Txns array.
        /// </summary>
        public IList<Txns> Txns { get; set; }


    }
    public class EmvTagData
    {
        public string Tvr { get; set; }
        public string Arc { get; set; }
        public string Pin { get; set; }
        public string Signature { get; set; }
        public string Mode { get; set; }
        public string Tsi { get; set; }
        /// <summary>
        /// JsonProperty is needed because these JSON keys contain spaces and cannot match a C#
        /// property name.
        /// </summary>
        [JsonProperty("Application Preferred Name")]
        public string ApplicationPreferredName { get; set; }
        public string Aid { get; set; }
        public string Iad { get; set; }
        [JsonProperty("Entry Method")]
        public string EntryMethod { get; set; }
        [JsonProperty("Application Label")]
        public string ApplicationLabel { get; set; }


    }
    public class Txns
    {
        public string SetlAmount { get; set; }
        public string SetlStat { get; set; }
        public string SalesDoc { get; set; }
        public string RetRef { get; set; }
    }
}
