namespace ZenmeTec.Ackroo.Utils.Json
{
    /// <summary>
    /// Reply of the Ackroo card and transaction calls (snake_case JSON, matched case-insensitively).
    /// Every member is a string: amounts and flags are read with Convert, and a member the reply
    /// does not carry stays null. A failed call carries only Error (for example "CardInvalid").
    /// </summary>
    public class Transaction
    {
        public string Error { get; set; }
        public string Transaction_Number { get; set; }
        public string Transaction_Date_Time { get; set; }
        public string Amount { get; set; }
        public string Amount_Redeemed { get; set; }
        public string Amount_Funded { get; set; }
        public string Gift { get; set; }
        public string Loyalty { get; set; }
        public string Active { get; set; }
        public string Gc_Balance { get; set; }
        public string El_Balance { get; set; }
        public string Loyalty_Earned_Balance { get; set; }
        public string Promo_Balance { get; set; }
    }
}
