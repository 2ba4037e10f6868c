/*
 * Holds one line item's quantity, prices, and flags; nothing here checks that Total equals Qty
 * times Price.
 */
namespace ZenmeTec
{
    public class Items
    {
        public decimal Qty      { get; set; }
        public int     Price    { get; set; }
        public int     Total    { get; set; }
        public string  NoItem   { get; set; }
        public string  Desc     { get; set; }
        public int     Eligible { get; set; }
    }
}
