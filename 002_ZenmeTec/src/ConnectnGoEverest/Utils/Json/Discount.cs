namespace ZenmeTec.ConnectnGoEverest.Utils.Json
{
    /// <summary>
    /// Discount of a benefit: a fraction (Percentage, 0.1 = 10 %) or a dollar Amount.
    /// </summary>
    public class Discount
    {
        public int Id { get; set; }
        public double Percentage { get; set; }
        public double Amount { get; set; }
    }
}
