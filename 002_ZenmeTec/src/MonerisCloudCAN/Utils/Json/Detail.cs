namespace ZenmeTec.MonerisCloudCAN.Utils.Json
{
    /// <summary>
    /// The "receipt" object of a Moneris Cloud reply. Every value stays the string the cloud sent
    /// (flags as "true"/"false", amounts as decimal text); absent keys leave null.
    /// </summary>
    public class Detail
    {
        public string Completed { get; set; }
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string ResponseCode { get; set; }
        public string ReceiptUrl { get; set; }
        public string Receipt { get; set; }
        public string ReceiptId { get; set; }
        public string TransId { get; set; }
        public string TransDate { get; set; }
        public string TransTime { get; set; }
        public string TerminalId { get; set; }
        public string BatchNumber { get; set; }
        public string CardName { get; set; }
        public string Pan { get; set; }
        public string Amount { get; set; }
        public string TipAmount { get; set; }
        public string SurchargeAmount { get; set; }
        public string EmvCashBackAmount { get; set; }
        public string DevicePurchaseCount { get; set; }
        public string DevicePurchaseTotal { get; set; }
        public string DeviceRefundCount { get; set; }
        public string DeviceRefundTotal { get; set; }
        public string DevicePaymentCorrectionCount { get; set; }
        public string DevicePaymentCorrectionTotal { get; set; }
    }
}
