/*
 * Models the per-item results of a wallet transaction reply: TransResponse groups outcome records
 * for cashless amounts, pre-purchase items and benefits, and each record carries a status, an
 * authorization number and an error text.
 */
namespace ZenmeTec.ConnectnGoEverest.Utils.Json.Transaction
{
    public class TransResponse
    {    
        public Cashless[] Cashless { get; set; }
        public PrePurchaseItems[] PrePurchaseItems { get; set; }
        public Benefits[] Benefits { get; set; }
    }

    /// <summary>
    /// These names match the wallet balance types in the enclosing Utils.Json namespace, but inside
    /// this namespace they resolve to these result types, so code that imports both must qualify
    /// them.
    /// </summary>
    public class Cashless
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public int Cashless_Type_Id { get; set; }
        public double Amount { get; set; }
        public int Authorization_Number { get; set; }
        public string Error { get; set; }
    }

    public class PrePurchaseItems
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public int Prepurchaseitem_Type_Id { get; set; }
        public int Quantity { get; set; }
        public int Authorization_Number { get; set; }
        public string Error { get; set; }
    }

    public class Benefits
    {
        public string Status { get; set; }
        public int Id { get; set; }
        public int Quantity { get; set; }
        public int Authorization_Number { get; set; }
        public string Error { get; set; }
    }
}
