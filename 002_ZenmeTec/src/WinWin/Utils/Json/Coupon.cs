/*
 * Property-only classes for a coupon and its promotion texts. A Coupon refers to a member,
 * promotion and merchant by integer ids and can also nest the full Promotion and a PromotionText.
 * Times are kept as unparsed strings.
 */
using System;

namespace ZenmeTec.WinWin.Utils.Json
{
    public class PromotionLanguage
    {
        public int PromotionId { get; set; }
        public string I18n { get; set; }
    }
 
    public class PromotionText
    {
        public PromotionLanguage PromotionLanguage { get; set; }
        public string Rebate { get; set; }
        public string Condition { get; set; }
        public string I18n { get; set; }
    }

    public class Coupon
    {
        public int Id { get; set; }
        public int MemberId { get; set; }
        public int PromotionId { get; set; }
        public int MerchantId { get; set; }
        public string CreationTime { get; set; }
        public string UseTime { get; set; }
        public string ExpirationTime { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Can hold null, unlike the plain int RebateType on Promotion.
        /// </summary>
        public Nullable<int> RebateType { get; set; }
        public double Value { get; set; }
        public string CreditaryCode { get; set; }
        public int MinReceiptValue { get; set; }
        public string MaitreDPLUs { get; set; }
        public int Locked { get; set; }
        public string LockedDate { get; set; }
        public int TransactionId { get; set; }
        public string ExternalCode { get; set; }
        public PromotionText PromotionText { get; set; }
        public Promotion Promotion { get; set; }
    }
}
