/*
 * A property-only class for one transaction. It links a member, branch, employee and coupon by
 * integer ids and can nest the full Coupon. Amounts and balances are doubles, and Time is an
 * unparsed string.
 */
using System;

namespace ZenmeTec.WinWin.Utils.Json
{
    public class Transaction
    {
        public int Id { get; set; }
        public string Time { get; set; }
        public int Period { get; set; }
        public int MerchantId { get; set; }
        public int BranchId { get; set; }
        public int EmployeeId { get; set; }
        public int MemberId { get; set; }
        public string Type { get; set; }
        public double Amount { get; set; }
        public double Point { get; set; }
        public double PointBalance { get; set; }
        public double Cash { get; set; }
        public double CashBalance { get; set; }
        public double PromotionValue { get; set; }
        public int CommunityId { get; set; }
        public Boolean Canceled { get; set; }
        /// <summary>
        /// These are plain ints, so a value of 0 cannot be told apart from a field that was never
        /// set.
        /// </summary>
        public int ParentTransactionId { get; set; }
        public int CouponId { get; set; }
        public Coupon Coupon { get; set; }
    }
}
