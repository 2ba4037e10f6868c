/*
 * Holds the fields of a JSON reply as plain string properties, plus nested EMV tag data and a list
 * of transaction entries. Every scalar value, amounts and codes included, is therefore kept as
 * text, and the caller has to parse it. When the class is read with Newtonsoft.Json, properties
 * without an attribute match JSON keys by name, ignoring case by default.
 */
using System.Collections.Generic;

namespace ZenmeTec.CardConnectUSA.Utils.Json
{
    public class Response
    {
        public string Token { get; set; }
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
        public string Tip { get; set; }
        public string Total { get; set; }
        /// <summary>
        /// Stays null when the reply has no tag-data object, so check it before reading its fields.
        /// </summary>
        public EmvTagData EmvTagData { get; set; }
        /// <summary>
        /// Stays null, not empty, when the reply carries no transaction list.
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
        /// A key that contains spaces cannot match a C# name. The attribute therefore names the
        /// exact JSON key, and the property is filled from that key rather than from its own name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Application Preferred Name")]
        public string ApplicationPreferredName { get; set; }
        public string Aid { get; set; }
        public string Iad { get; set; }
        [Newtonsoft.Json.JsonProperty("Entry Method")]
        public string EntryMethod { get; set; }
        [Newtonsoft.Json.JsonProperty("Application Label")]
        public string ApplicationLabel { get; set; }
    }

    public class Txns
    {
        /// <summary>
        /// Settlement values are kept as strings, like the top-level fields.
        /// </summary>
        public string SetlAmount { get; set; }
        public string SetlStat { get; set; }
        public string SalesDoc { get; set; }
        public string RetRef { get; set; }
    }
}
