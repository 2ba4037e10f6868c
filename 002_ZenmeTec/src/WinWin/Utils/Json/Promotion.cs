/*
 * A property-only class for a promotion. It holds French and English rebate and condition texts
 * side by side and also nests a PromotionText. RebateType is a plain int here, while Coupon's is
 * nullable.
 */
using System;

namespace ZenmeTec.WinWin.Utils.Json
{
    public class Promotion
    {
        public int Id { get; set; }
        public int MerchantId { get; set; }
        public string CreationTime { get; set; }
        public string Name { get; set; }
        public string RebateFr { get; set; }
        public string RebateEn { get; set; }
        public int RebateType { get; set; }
        public double Value { get; set; }
        public int Duration { get; set; }
        public string ConditionFr { get; set; }
        public string ConditionEn { get; set; }
        public Boolean Active { get; set; }
        public string CreditaryCode { get; set; }
        public int MinReceiptValue { get; set; }
        public string MaitreDPLUs { get; set; }
        public string ExternalCode { get; set; }
        public Boolean Archive { get; set; }
        public PromotionText PromotionText { get; set; }
    }
}
