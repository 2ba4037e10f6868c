/*
 * A property-only class for a product. Its Id is a string, unlike the integer ids on the other
 * classes in these files, and Price is a double.
 */
using System;

namespace ZenmeTec.WinWin.Utils.Json
{
    public class Product
    {
        public string Id { get; set; }
        public int MerchantId { get; set; }        
        public Boolean Fixed { get; set; }
        public double Price { get; set; }
        public Boolean RequiresSerialNumber { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Boolean Archived { get; set; }
    }
}
