namespace ZenmeTec.VelCloud.Utils.Json
{
    /// <summary>
    /// A coupon as the coupon service sends it: its code, the card type it applies to and up to
    /// two PLUs with their amounts (text, as the POS receives them). Expiry is "yyyy-MM-dd".
    /// </summary>
    public class Coupon
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Expiry { get; set; }
        public int CardType { get; set; }
        public string Plu1 { get; set; }
        public string Plu2 { get; set; }
        public string Plu1Amount { get; set; }
        public string Plu2Amount { get; set; }
    }

    /// <summary>
    /// Body of a refused apply: {"error_code": "NOT_FOUND" or "EXPIRED", "message": ...}.
    /// </summary>
    public class Error
    {
        public string Error_Code { get; set; }
        public string Message { get; set; }
    }
}
