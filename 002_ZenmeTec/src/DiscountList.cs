/*
 * Holds a discount count and an array of discount entries. Every entry field is a string except
 * the type. Nothing here keeps the count equal to the array length.
 */
using System;

namespace ZenmeTec
{
    public class DiscountList
    {
        public int DiscountCount { get; set; }
        public DiscountT[] Discounts { get; set; }

        public class DiscountT
        {
            public string Discount { get; set; }
            public string Description { get; set; }
            public LanvaliaEftDiscountType Type { get; set; }
            public string Expiration { get; set; }
            public string Value { get; set; }
        }
    }
}
