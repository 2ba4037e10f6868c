/*
 * A flat record that covers several reply shapes: one object can carry card transaction results,
 * subscription details and operation totals. Newtonsoft.Json fills whichever members the JSON
 * contains and leaves the rest null. Every member is a string, so callers must parse amounts,
 * dates and codes.
 */
using Newtonsoft.Json;

namespace ZenmeTec.PayFactoCAN.Utils.Json
{
    public class Response
    {
        /// <summary>
        /// Card transaction fields: amounts, card and EMV data, authorization and terminal numbers,
        /// the return code and the error text.
        /// </summary>
        public string AccountType { get; set; }
        /// <summary>
        /// Money fields keep the text as sent, and a JSON number such as 10.5 becomes "10.5", so no
        /// numeric parsing or rounding happens during deserialization.
        /// </summary>
        public string Amount { get; set; }
        public string AuthorizationNumber { get; set; }
        public string AvsStatus { get; set; }
        public string BankTerminalNumber { get; set; }
        public string BatchNumber { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string CashbackAmount { get; set; }
        public string CompanyNumber { get; set; }
        public string CustomerNumber { get; set; }
        public string CvmResults { get; set; }
        public string Cvv2Cvc2Status { get; set; }
        public string DemoMode { get; set; }
        public string Email { get; set; }
        public string EmvAid { get; set; }
        public string EmvLabel { get; set; }
        public string EmvTc { get; set; }
        public string EmvTsi { get; set; }
        public string EmvTvr { get; set; }
        public string ErrorDescription { get; set; }
        public string ExpirationDate { get; set; }
        public string HolderName { get; set; }
        public string InvoiceNumber { get; set; }
        public string IopIssuerConfirmationNumber { get; set; }
        public string IopIssuerName { get; set; }
        public string LanguageCode { get; set; }
        public string MerchantNumber { get; set; }
        public string OperatorId { get; set; }
        public string ReceiptDisp { get; set; }
        public string ReferenceNumber { get; set; }
        public string ReturnCode { get; set; }
        public string SecureId { get; set; }
        public string SequenceNumber { get; set; }
        public string ServerNumber { get; set; }
        public string SignatureBase64Png { get; set; }
        public string SurchargeAmount { get; set; }
        public string TaxAmount { get; set; }
        public string TerminalDisp { get; set; }
        public string TerminalInvoiceNumber { get; set; }
        public string TerminalNumber { get; set; }
        public string ThreeDsStatus { get; set; }
        public string TimeStamp { get; set; }
        public string TipAmount { get; set; }
        public string Token { get; set; }
        public string TransactionNumber { get; set; }
        public string TrxCode { get; set; }
        public string TrxDate { get; set; }
        public string TrxMethod { get; set; }
        public string TrxTime { get; set; }
        public string TrxType { get; set; }

        /// <summary>
        /// A second group named for subscription records: identifiers, schedule dates, frequency,
        /// payment count, and return codes for both the schedule and its transaction.
        /// </summary>
        public string Id { get; set; }
        public string AccountNumber { get; set; }
        /// <summary>
        /// Client is a plain string member and has no link to the Http Client class of the same
        /// name in another namespace.
        /// </summary>
        public string Client { get; set; }
        public string CurrencyCode { get; set; }
        public string Description { get; set; }
        public string EndDate { get; set; }
        public string Frequency { get; set; }
        public string LastInvoiceDate { get; set; }
        public string Name { get; set; }
        public string NextInvoiceDate { get; set; }
        public string NumberOfPayments { get; set; }
        public string RecurReturnCode { get; set; }
        public string StartDate { get; set; }
        public string Status { get; set; }
        public string SubscriptionId { get; set; }
        public string TransactionReturnCode { get; set; }

        /// <summary>
        /// Result fields for the operation as a whole, held apart from the per-transaction
        /// ReturnCode.
        /// </summary>
        public string OperationStatus { get; set; }
        public string TotalAmount { get; set; }
    }
}
