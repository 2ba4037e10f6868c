/*
 * Describes one order as a plain data graph: identifiers, status and timing, a set of int totals,
 * payments, and two item arrays whose items can nest modifiers. No member computes or checks
 * anything, so the totals and item prices are independent values that whoever fills the object
 * must keep consistent. Nested enums give each coded field a fixed set of values, and the first
 * member of each is the default for an unset property.
 */
namespace ZenmeTec
{
    using System;

    public class OrderDetails
    {
        public string                   Id            { get; set; }
        public string                   LoyaltyTransactionId { get; set; }
        public StatusT                  Status        { get; set; }
        public OrderType                Type          { get; set; }
        public OriginT                  Origin        { get; set; }
        /// <summary>
        /// Both times default to DateTime.MinValue when unset, and nothing ties DueAt to OrderedAt.
        /// </summary>
        public DateTime                 OrderedAt     { get; set; }
        public DateTime                 DueAt         { get; set; }
        /// <summary>
        /// Each total is a separate int, and Total is stored here rather than derived from the
        /// other totals.
        /// </summary>
        public int                      SubTotal          { get; set; }
        public int                      TaxTotal          { get; set; }
        public int                      GratuityTotal     { get; set; }
        public int                      DeliveryFeesTotal { get; set; }
        public int                      OtherFeesTotal    { get; set; }
        public int                      DiscountTotal     { get; set; }
        public int                      PaidInTotal       { get; set; }
        public int                      Total             { get; set; }
        public int                      TipTotal      { get; set; }
        public string                   OrderingModeId   { get; set; }
        public string                   OrderingModeName { get; set; }
        public string                   RevenueCenterId   { get; set; }
        public string                   RevenueCenterName { get; set; }
        public string                   CurrencyCode  { get; set; }
        /// <summary>
        /// Array properties stay null until assigned, so readers should handle null as well as
        /// empty arrays.
        /// </summary>
        public PaymentT[]               Payments      { get; set; }
        public ItemT[]                  LoyaltyItems  { get; set; }
        public ItemT[]                  Items         { get; set; }
        
        /// <summary>
        /// One tender applied to the order; Amount is an int, like the order totals.
        /// </summary>
        public class PaymentT
        {
            public TenderTypeT        Tender          { get; set; }
            public string             Last4           { get; set; }
            public int                Amount          { get; set; }
        }

        /// <summary>
        /// One order line; because Modifiers holds ItemT again, an item can carry a tree of nested
        /// items of any depth.
        /// </summary>
        public class ItemT
        {
            public enum ItemTypeT
            {
                Normal,
                Reward,
                Discount,
            }

            public enum LanvaliaItemTypeT
            {
                Regular,
                DiscountItem,
            }

            /// <summary>
            /// Type and LanvaliaType are separate enums, so an item may have any combination of the
            /// two.
            /// </summary>
            public ItemTypeT                 Type          { get; set; }
            public LanvaliaItemTypeT           LanvaliaType    { get; set; }
            public string                    LoyaltyId     { get; set; }
            public string                    ItemId        { get; set; }
            public string                    ExternalId    { get; set; }
            public string                    PLU           { get; set; }
            public string                    Name          { get; set; }
            public string                    Division      { get; set; }
            public string                    DivisionExternalId { get; set; }
            /// <summary>
            /// Quantity is decimal, so it allows fractional amounts, while the price fields are
            /// int.
            /// </summary>
            public decimal                   Quantity      { get; set; }
            public int                       MealCount     { get; set; }
            public int                       UnitPrice     { get; set; }
            public int                       TotalPrice    { get; set; }
            public int                       LoyaltyValue  { get; set; }
            public ItemT[]                   Modifiers     { get; set; }
        }

        /// <summary>
        /// Enum members take sequential values from zero, so reordering or inserting members
        /// changes the value that any stored integer maps to.
        /// </summary>
        public enum OrderType
        {
            Unspecified,
            Table,
            QuickService,
            TakeOut,
            Delivery,
            QueueLane,
            RunningBill,
        }

        public enum OriginT
        {
            Local,
            WebConnect,
        }

        /// <summary>
        /// An order whose Status was never set reads as Unspecified, the first member.
        /// </summary>
        public enum StatusT
        {
            Unspecified,
            NotOrdered,
            Cancelled,
            Ordered,
            Printed,
            Paying,
            Paid,
            Completed,
            Refunding,
            Refunded,
            Voiding,
            Voided,
            VoidingRefund,
            VoidedRefund,
        }
        
        public enum TenderTypeT
        {
            Unspecified,
            Cash,
            Credit,
            Debit,
            Check,
            Prepaid,
            Gift,
            Loyalty,
            Transfer,
            Other,
        }
    }
}
