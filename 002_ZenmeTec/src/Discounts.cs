/*
 * Holds one discount entry as plain settable properties; Qty is decimal, Amount an int.
 */
namespace ZenmeTec
{
    public class Discounts
    {
        public string  Discount { get; set; }
        public int     Amount   { get; set; }
        public decimal Qty      { get; set; }
        public string  Name     { get; set; }
    }
}
