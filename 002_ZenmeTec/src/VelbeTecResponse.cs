/*
 * Builds the answer JSON as text by reflection. Each ToStringXxx names the properties for one kind
 * of answer, and ToJson writes the four header fields first, then the named properties, then the
 * receipt fields when asked. AddFields looks each name up with GetProperty, so every name must
 * exactly match a public property of this class, or GetProperty returns null and the call throws.
 * Ordinary strings are quoted and escaped, while a JsonFields value whose trimmed text starts with
 * {, [ or a quote goes in raw, so that text must itself be valid JSON for the whole answer to
 * parse.
 */
using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace ZenmeTec
{
    /// <summary>
    /// The answer NativeMethods sends back to the POS. Each ToStringXxx writes, as one JSON object,
    /// the fields its family of transactions carries. The receipt and list fields already hold JSON
    /// (built by the processors) and are inserted as they are.
    /// </summary>
    public class VelbeTecResponse : IVelbeTecResponse
    {
        public int Acquirer { get; set; }
        public int TransactionType { get; set; }
        public uint NoPort { get; set; }
        /// <summary>
        /// VcProcess compares this with GatewayConst.RESULT_OK to produce its boolean return value.
        /// </summary>
        public int Result { get; set; }
        public string Message { get; set; } = "";
        public int Amount { get; set; }
        public int Tip { get; set; }
        public int Amount2 { get; set; }
        public int SurchargeFees { get; set; }
        public int Total { get; set; }
        public int VerifySignature { get; set; }
        public string MerchantReceipt { get; set; } = "";
        public string TaggedMerchantReceipt { get; set; } = "";
        public string CustomerReceipt { get; set; } = "";
        public string TaggedCustomerReceipt { get; set; } = "";
        /// <summary>
        /// Listed in JsonFields, so the coupon list array that VcProcess stores here is inserted
        /// raw rather than as a quoted string.
        /// </summary>
        public string ReportDetail { get; set; } = "";
        /// <summary>
        /// Not listed in JsonFields, so it is always written as a quoted JSON string, even when the
        /// text looks like JSON.
        /// </summary>
        public string NoTransaction { get; set; } = "";
        public int CardBrand { get; set; }
        public int DeviceModel { get; set; }
        public int PrintReceipt { get; set; }
        public string ReversalReceipt { get; set; } = "";
        public string CustomerShortReceipt { get; set; } = "";
        public string TaggedCustomerShortReceipt { get; set; } = "";
        /// <summary>
        /// Written as the lowercase literals true or false.
        /// </summary>
        public bool Timeout { get; set; }
        public int PrintHeader { get; set; }
        public int MemberId { get; set; }
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        /// <summary>
        /// Written with the invariant culture, so 12.5 appears as 12.5 and not 12,5 under a French
        /// culture.
        /// </summary>
        public double NbPoints { get; set; }
        public double PointsAdded { get; set; }
        public string RewardsList { get; set; } = "";
        public int NoBatch { get; set; }
        public string ExpDate { get; set; } = "";
        public int LoyPtsTotal { get; set; }
        public int LoyPtsBefore { get; set; }
        public int LoyPtsEarned { get; set; }
        public int LoyPtsRedeemed { get; set; }
        public int LoyPtsTotalDollars { get; set; }
        public int LoyPtsAvailable { get; set; }
        public int LoyPtsAvailableDollars { get; set; }
        public string LoyPtsLabel { get; set; } = "";
        public int LoyRedeemable { get; set; }
        public string NoCard { get; set; } = "";
        public int ProfileLanguage { get; set; }
        public string ProfilesList { get; set; } = "";
        public string ProgressList { get; set; } = "";
        public string DiscountsList { get; set; } = "";
        /// <summary>
        /// Included by most ToStringXxx methods, but not by ToStringOpenPort, ToStringDuplicate,
        /// ToStringCardTrack2, ToStringReturnConfig or the two NoTransaction forms.
        /// </summary>
        public int Code { get; set; }
        public int CardType { get; set; }
        public string Plu1 { get; set; } = "";
        public string Plu2 { get; set; } = "";
        public string Plu1Amount { get; set; } = "";
        public string Plu2Amount { get; set; } = "";
        public string Last4 { get; set; } = "";
        public string Photo { get; set; } = "";
        /// <summary>
        /// Five empty strings by default, which serialise as the array ["","","","",""].
        /// </summary>
        public string[] CustomMessage { get; set; } = new string[] { "", "", "", "", "" };
        public string TokenData { get; set; } = "";
        public string NameOnCard { get; set; } = "";
        public string Track2 { get; set; } = "";
        public string SmaTerminalId { get; set; } = "";

        /* Champs de chaque famille de réponse */
        private static readonly string[] Header = { "TransactionType", "Acquirer", "Result", "Message" };
        /// <summary>
        /// These six fields are always appended last, after the method's own fields.
        /// </summary>
        private static readonly string[] Receipts = { "MerchantReceipt", "CustomerReceipt", "CustomerShortReceipt", "TaggedMerchantReceipt", "TaggedCustomerReceipt", "TaggedCustomerShortReceipt" };
        /// <summary>
        /// Fields whose text is JSON already; anything else in them is written as a JSON string.
        /// </summary>
        private static readonly string[] JsonFields = { "MerchantReceipt", "TaggedMerchantReceipt", "CustomerReceipt", "TaggedCustomerReceipt", "ReportDetail", "ReversalReceipt", "CustomerShortReceipt", "TaggedCustomerShortReceipt", "RewardsList", "ProfilesList", "ProgressList", "DiscountsList", "Photo" };

        public string ToStringOpenPort()
        {
            return ToJson("NoPort", "DeviceModel");
        }

        public string ToStringEftTransac()
        {
            // ReversalReceipt is in JsonFields, so receipt JSON stored there is inserted raw, just
            // before the six Receipts fields.
            return ToJson(Receipts, "Code", "NoPort", "DeviceModel", "NoTransaction", "Amount", "Amount2", "Tip", "SurchargeFees", "Total", "CardBrand", "CardType", "VerifySignature", "Timeout", "NoBatch", "Last4", "NameOnCard", "TokenData", "ExpDate", "NoCard", "CustomMessage", "PrintHeader", "PrintReceipt", "ReversalReceipt");
        }

        public string ToStringReport()
        {
            return ToJson(Receipts, "Code", "NoPort", "DeviceModel", "NoTransaction", "NoBatch", "Amount", "Amount2", "Tip", "Total", "CardBrand", "Timeout", "PrintHeader", "PrintReceipt", "ReportDetail");
        }

        public string ToStringManagement()
        {
            return ToJson("Code", "NoPort", "DeviceModel", "TokenData", "PrintReceipt", "ReportDetail");
        }

        public string ToStringDuplicate()
        {
            // Writes no Code and no Plu fields, so in this form only Result and Message report the
            // outcome.
            return ToJson(Receipts, "NoPort", "DeviceModel", "NoTransaction", "Amount", "Amount2", "Tip", "Total", "CardBrand", "CardType", "PrintHeader", "PrintReceipt");
        }

        public string ToStringBasic()
        {
            // For example, this gives { "TransactionType": 5, "Acquirer": 2, "Result": 0,
            // "Message": "...", "Code": 0 } with those property values.
            return ToJson("Code");
        }

        public string ToStringRedemptionTrans()
        {
            return ToJson(Receipts, "Code", "DeviceModel", "NoTransaction", "NoCard", "Amount", "Amount2", "Total", "CardType", "ExpDate", "CustomMessage", "PrintHeader", "PrintReceipt");
        }

        public string ToStringMemberInfo()
        {
            return ToJson("Code", "MemberId", "FirstName", "LastName", "NbPoints", "NoCard", "ProfilesList");
        }

        public string ToStringRewardsList()
        {
            return ToJson("Code", "MemberId", "RewardsList");
        }

        public string ToStringAddPoints()
        {
            return ToJson(Receipts, "Code", "MemberId", "NbPoints", "PointsAdded", "NoTransaction", "LoyPtsEarned", "LoyPtsTotal", "PrintHeader", "PrintReceipt");
        }

        public string ToStringCardInfo()
        {
            return ToJson(Receipts, "Code", "CustomMessage", "NoCard", "MemberId", "FirstName", "LastName", "NbPoints", "ProfileLanguage", "LoyPtsTotal", "LoyPtsTotalDollars", "LoyPtsAvailable", "LoyPtsAvailableDollars", "LoyPtsLabel", "LoyRedeemable", "Photo", "RewardsList", "ProgressList", "DiscountsList", "PrintHeader", "PrintReceipt");
        }

        public string ToStringNoTransaction()
        {
            // With no fields and no receipts, the answer holds only the four header fields.
            return ToJson();
        }

        public string ToStringNoTransactionAmount()
        {
            return ToJson("Amount");
        }

        public string ToStringDiscountsInfo()
        {
            return ToJson(Receipts, "Code", "CustomMessage", "DiscountsList", "PrintHeader", "PrintReceipt");
        }

        /// <summary>
        /// The loyalty providers return their configuration in RewardsList as a field list that
        /// begins with ", " and already carries Acquirer, so it is appended inside this object.
        /// </summary>
        public string ToStringReturnConfig()
        {
            // The header is written here without Acquirer, because RewardsList may supply it.
            StringBuilder json = new StringBuilder("{ ");
            AddFields(json, "TransactionType", "Result", "Message");
            // If RewardsList is ", \"Acquirer\": 7, \"X\": 1", the answer becomes { ...,
            // "Message": "...", "Acquirer": 7, "X": 1 }; without its leading ", " the object would
            // not parse.
            if (string.IsNullOrEmpty(RewardsList))
                AddFields(json, "Acquirer");
            else
                json.Append(RewardsList);
            return json.Append(" }").ToString();
        }

        public string ToStringAccumulation()
        {
            return ToJson(Receipts, "Code", "CustomMessage", "NoTransaction", "Amount", "Amount2", "Total", "LastName", "LoyPtsTotal", "LoyPtsBefore", "LoyPtsEarned", "LoyPtsRedeemed", "LoyPtsTotalDollars", "LoyPtsAvailable", "LoyPtsAvailableDollars", "LoyPtsLabel", "LoyRedeemable", "Photo", "RewardsList", "ProgressList", "DiscountsList", "PrintHeader", "PrintReceipt");
        }

        public string ToStringNoCard()
        {
            return ToJson("Code", "NoCard");
        }

        public string ToStringNoCardWithReceipt()
        {
            return ToJson(Receipts, "Code", "NoCard", "NoTransaction", "Amount", "Amount2", "Total", "CardType", "PrintHeader", "PrintReceipt");
        }

        public string ToStringCoupon()
        {
            // Writes the fields that SetCoupon fills, and the PLU amounts come out as quoted
            // strings because they are text.
            return ToJson("Code", "CardType", "Plu1", "Plu2", "Plu1Amount", "Plu2Amount");
        }

        public string ToStringCardTrack2()
        {
            return ToJson("NoPort", "DeviceModel", "CardBrand", "Track2", "PrintHeader");
        }

        public string ToStringSeeMyAppsInit()
        {
            return ToJson("Code", "SmaTerminalId");
        }

        /// <summary>
        /// Passes an empty receipts array so that only the header and the named fields are written.
        /// </summary>
        private string ToJson(params string[] fields)
        {
            return ToJson(new string[0], fields);
        }

        /// <summary>
        /// { "TransactionType": n, "Acquirer": n, "Result": n, "Message": "...", then the fields,
        /// then the receipts }
        /// </summary>
        private string ToJson(string[] receipts, params string[] fields)
        {
            // "{ " is two characters, which is the length AddFields tests to decide whether a
            // comma is needed.
            StringBuilder json = new StringBuilder("{ ");
            AddFields(json, Header);
            AddFields(json, fields);
            // Receipts come after the named fields because the three AddFields calls append to one
            // builder in this order.
            AddFields(json, receipts);
            return json.Append(" }").ToString();
        }

        private void AddFields(StringBuilder json, params string[] fields)
        {
            foreach (string field in fields)
            {
                // Looks the name up on VelbeTecResponse itself rather than GetType(), so only
                // public properties declared on this class, matched case-sensitively, can be
                // written.
                object value = typeof(VelbeTecResponse).GetProperty(field).GetValue(this, null);
                string text;
                if (value is string s)
                {
                    // The trim only decides the raw case; the quoted case escapes the original
                    // untrimmed string.
                    string trimmed = s.Trim();
                    // For example, ReportDetail " [1,2] " is written as [1,2], ReportDetail "abc"
                    // as "abc" in quotes, and Message "[x]" is quoted because Message is not in
                    // JsonFields. An empty JsonFields value is written as "".
                    bool isJson = Array.IndexOf(JsonFields, field) >= 0 && (trimmed.StartsWith("{") || trimmed.StartsWith("[") || trimmed.StartsWith("\""));
                    text = isJson ? trimmed : JsonConvert.ToString(s);
                }
                else if (value is string[] lines)
                    text = JsonConvert.SerializeObject(lines);
                else if (value is bool b)
                    text = b ? "true" : "false";
                else if (value == null)
                    text = "null";
                else
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);

                // A length above 2 means some field has already been written, even by an earlier
                // AddFields call on the same builder, so the comma is placed correctly across
                // calls.
                if (json.Length > 2)
                    json.Append(", ");
                // The property name is written unescaped, which holds because property names
                // contain no quotes or backslashes.
                json.Append('"').Append(field).Append("\": ").Append(text);
            }
        }
    }
}
