using System;
using System.Linq;
using Newtonsoft.Json;
using ZenmeTec.Spendgo.Client;

namespace ZenmeTec.Spendgo.Client
{
  // A modifier to a POS item.
  public class PosItemModifier
  {
    /// <summary>
    /// Builds a modifier from a POS line, recursing into nested modifiers. A null modifier list
    /// becomes an empty array, so the "modifiers" key is always sent rather than omitted.
    /// </summary>
    public static PosItemModifier FromRequest(OrderDetails.ItemT details)
    {
      // Prices arrive in cents and are divided by 100, so a UnitPrice of 250 becomes a cost of
      // 2.50. Quantity is copied as the POS total, and the parent item later divides it down to a
      // per-item count.
      return new PosItemModifier
      {
        Product = details.ItemId,
        Modifiers = details.Modifiers?.Select(x => PosItemModifier.FromRequest(x)).ToArray() ?? Array.Empty<PosItemModifier>(),
        Label = details.Name,
        Cost = details.UnitPrice / 100m,
        Categories = new string[] { details.Division },
        Quantity = details.Quantity,
      };
    }

    // The SKU# of the product in the catalogue.
    // Optional unless a single POS item has enrolled modifiers that affect the pricing.
    [JsonProperty("product", NullValueHandling = NullValueHandling.Ignore)]
    public string Product { get; set; }
    // An optional array of sub-modifiers
    [JsonProperty("modifiers", NullValueHandling = NullValueHandling.Ignore)]
    public PosItemModifier[] Modifiers {  get; set; }

    // The friendly name of the modifier.
    [JsonProperty("label")]
    public string Label { get; set; }

    // The potentially negative modifier item cost.
    [JsonProperty("cost")]
    public decimal Cost { get; set; }

    // An optional array of category keywords.
    [JsonProperty("categories", NullValueHandling = NullValueHandling.Ignore)]
    public string[] Categories { get; set; }

    // Must match the quantity of the root POS item.
    [JsonProperty("quantity")]
    public decimal Quantity {  get; set; }

  }

  /// <summary>
  /// One line item inside a PosEntry. Its cost is per unit and carries the refund sign.
  /// </summary>
  public class PosItem
  {
    /// <summary>
    /// Builds the item and flips the cost sign on refunds. Modifier quantities are rescaled here so
    /// they are relative to a single root item.
    /// </summary>
    public static PosItem FromRequest(OrderDetails.ItemT details, bool refund)
    {
      var ret = new PosItem
      {
        Product = details.ItemId,
        Modifiers = details.Modifiers?.Select(PosItemModifier.FromRequest).ToArray() ?? Array.Empty<PosItemModifier>(),
        Label = details.Name,
        Cost = (details.UnitPrice / 100m) * (refund ? -1 : 1),
        Categories = new string[] { details.Division },
      };
      // This guard skips the division when the line quantity is zero, which would otherwise throw
      // DivideByZeroException on decimal. For example, a modifier quantity of 6 on a line of 3
      // becomes 2 per item.
      if(details.Quantity != 0)
      {
        // This changes only the top-level modifiers. Nested sub-modifiers keep the quantity they
        // were given.
        foreach (var mod in ret.Modifiers)
          mod.Quantity /= details.Quantity;
      }
      return ret;
    }

    // The SKU# of the product in the catalogue.
    [JsonProperty("product", NullValueHandling = NullValueHandling.Ignore)]
    public string Product {  get; set; }

    // An optional array of PosItemModifier values.
    [JsonProperty("modifiers", NullValueHandling = NullValueHandling.Ignore)]
    public PosItemModifier[] Modifiers { get; set; }

    // The friendly name of the item.
    [JsonProperty("label")]
    public string Label { get; set; }

    // The potentially negative line item cost.
    [JsonProperty("cost")]
    public decimal Cost { get; set; }

    // An optional array of category keywords.
    [JsonProperty("categories", NullValueHandling = NullValueHandling.Ignore)]
    public string[] Categories { get; set; }
  }

  /// <summary>
  /// One basket line: a quantity plus the item it counts.
  /// </summary>
  public class PosEntry
  {
    /// <summary>
    /// On refunds both the quantity and the item cost are negated, so the quantity is negative as
    /// the service expects for returns.
    /// </summary>
    public static PosEntry FromRequest(OrderDetails.ItemT details, bool refund)
    {
      return new PosEntry
      {
        Quantity = (refund ? -1 : 1) * details.Quantity,
        Item = PosItem.FromRequest(details, refund),
      };
    }

    // Line item details.
    [JsonProperty("posItem")]
    public PosItem Item {  get; set; }

    // Must be negative on returns.
    [JsonProperty("quantity")]
    public decimal Quantity {  get; set; }
  }

  /// <summary>
  /// A reward redeemed in the order, taken from a POS loyalty discount item.
  /// </summary>
  public class RedeemedReward
  {
    /// <summary>
    /// LoyaltyValue is in cents and negated, so a POS value of -500 becomes a discount of 5.00. The
    /// provider and level are fixed strings.
    /// </summary>
    public static RedeemedReward FromRequest(OrderDetails.ItemT details)
    {
      return new RedeemedReward
      {
        Provider = "spendgo",
        Id = details.LoyaltyId,
        Level = "basket",
        Product = details.PLU,
        Discount = (-details.LoyaltyValue) / 100m,
      }; 
    }

    // Spendgo.
    [JsonProperty("provider")]
    public string Provider {  get; set; }

    // Spendgo reward GUID. Optional on void/refund.
    [JsonProperty("id")]
    public string Id {  get; set; }

    // The reward level, such as 'basket'.
    [JsonProperty("level")]
    public string Level {  get; set; }

    // Optional SKU# of the catalogue item.
    [JsonProperty("product", NullValueHandling = NullValueHandling.Ignore)]
    public string Product { get; set; }

    // The positive discount.
    [JsonProperty("discount")]
    public decimal Discount { get; set; }
  }

  /// <summary>
  /// Cart sent with the order: its POS entries plus any rewards redeemed.
  /// </summary>
  public class Basket
  {

    // Generated if not provided.
    [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
    public string Uuid {  get; set; }

    // Rewards.
    [JsonProperty("rewards", NullValueHandling = NullValueHandling.Ignore)]
    public RedeemedReward[] Rewards { get; set; }

    // Items.
    [JsonProperty("posEntries")]
    public PosEntry[] PosEntries { get; set; }

    /// <summary>
    /// Rewards are built only from loyalty items of type Discount. Null lists yield empty arrays,
    /// so "rewards" and "posEntries" are always present.
    /// </summary>
    public static Basket FromRequest(OrderDetails details)
    {
      // Both Refunded and Refunding count as refunds, and either one makes every entry's quantity
      // and cost negative.
      bool refund = (details.Status == OrderDetails.StatusT.Refunded) || (details.Status == OrderDetails.StatusT.Refunding);
      return new Basket()
      {
        Uuid = null,
        Rewards = details.LoyaltyItems?.Where(x => x.Type == OrderDetails.ItemT.ItemTypeT.Discount).Select(x => RedeemedReward.FromRequest(x)).ToArray() ?? Array.Empty<RedeemedReward>(),
        PosEntries = details.Items?.Select(x => PosEntry.FromRequest(x, refund)).ToArray() ?? Array.Empty<PosEntry>(),
      };
    }
  }

  /// <summary>
  /// Address shape for the order. FromRequest always leaves it null, so it is never serialized.
  /// </summary>
  public class ClientAddress
  {
    /// <summary>
    /// A street address, street number.
    /// </summary>
    [JsonProperty("street")]
    public string Street {  get; set; }

    /// <summary>
    /// A cross street address.
    /// </summary>
    [JsonProperty("cross")]
    public string Cross {  get; set; }

    /// <summary>
    /// A city name.
    /// </summary>
    [JsonProperty("city")]
    public string City {  get; set; }

    /// <summary>
    /// An alphanumeric postal, zip code.
    /// </summary>
    [JsonProperty("code")]
    public string Code {  get; set; }

    /// <summary>
    /// A geographical region symbol.
    /// </summary>
    [JsonProperty("region")]
    public string Region { get; set; }

    /// <summary>
    /// A country symbol.
    /// </summary>
    [JsonProperty("country")]
    public string Country { get; set; }
  }

  /// <summary>
  /// One tender line in the order, converted from a POS payment.
  /// </summary>
  public class Payment
  {
    /// <summary>
    /// Convert the POS payment to what's used in Spendgo Order.
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public static Payment FromRequest(OrderDetails.PaymentT p)
    {
      // Amount is converted from cents to a decimal. Issuer is never set, so it is dropped from
      // the JSON.
      return new Payment()
      {
        Tender = TenderTypeToTender(p.Tender),
        Suffix = p.Last4,
        Amount = p.Amount / 100m,
      };
    }

    /// <summary>
    /// Maps POS tender kinds onto the service's tender words. The value "other" is never produced:
    /// every unlisted kind falls to "cash".
    /// </summary>
    public static string TenderTypeToTender(OrderDetails.TenderTypeT t)
    {
      switch (t)
      {
        // Only check, credit and debit map one to one.
        case OrderDetails.TenderTypeT.Check:
          return "check";
        case OrderDetails.TenderTypeT.Credit:
          return "credit";
        case OrderDetails.TenderTypeT.Debit:
          return "debit";
        // Gift, loyalty and prepaid all report as "prepaid".
        case OrderDetails.TenderTypeT.Gift:
        case OrderDetails.TenderTypeT.Loyalty:
        case OrderDetails.TenderTypeT.Prepaid:
          return "prepaid";
        // Any unmapped or future enum value also lands on "cash" through the default branch.
        case OrderDetails.TenderTypeT.Cash:
        case OrderDetails.TenderTypeT.Unspecified:
        case OrderDetails.TenderTypeT.Transfer:
        case OrderDetails.TenderTypeT.Other:
        default:
          return "cash";

      }
    }

    /// <summary>
    /// The type of payment instrument — 'cash', 'check', 'credit', 'debit', 'prepaid', or 'other'.
    /// </summary>
    [JsonProperty("tender", NullValueHandling = NullValueHandling.Ignore)]
    public string Tender { get; set; }

    /// <summary>
    /// The payment instrument issuer — 'amex', 'diners', 'discover', 'interac', 'mastercard', or 'visa'.
    /// </summary>
    [JsonProperty("issuer", NullValueHandling = NullValueHandling.Ignore)]
    public string Issuer {  get; set; }

    /// <summary>
    /// The trailing 4-digits of the payment instrument.
    /// </summary>
    [JsonProperty("suffix", NullValueHandling = NullValueHandling.Ignore)]
    public string Suffix {  get; set; }

    /// <summary>
    /// The payment amount in decimal format.
    /// </summary>
    [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
    public decimal Amount { get; set; }
  }

  /// <summary>
  /// Top-level order document sent to the loyalty service.
  /// </summary>
  public class Order
  {
    /// <summary>
    /// Marshal an order's request to the cleartext Spendgo Order format.
    /// </summary>
    /// <param name="details"></param>
    /// <returns></returns>
    static public Order FromRequest(OrderDetails details, string vendor, string brand)
    {
      // SubTotal adds gratuity and removes delivery fees, since delivery is sent on its own line.
      // For example, 1000 + 100 - 200 gives 9.00. Discount is the absolute value of the order
      // discount plus loyalty discount totals, so it is always sent as positive.
      var o = new Order()
      {
        Id = details.Id,
        Source = "instore",
        Transaction = details.LoyaltyTransactionId,
        Status = details.Status.ToSpendgoStatus(),
        Type = "regular",
        Rendition = details.Type.ToRendition(),
        Placed = details.OrderedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
        Wanted = details.DueAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
        Vendor = vendor,
        Brand = brand,
        SubTotal = (details.SubTotal + details.GratuityTotal - details.DeliveryFeesTotal) / 100m,
        Tax = details.TaxTotal / 100m,
        Tip =  details.TipTotal / 100m,
        Delivery =  details.DeliveryFeesTotal / 100m,
        Discount = Math.Abs((details.DiscountTotal + (details.LoyaltyItems?.Where(x => x.Type == OrderDetails.ItemT.ItemTypeT.Discount).Sum(x => x.TotalPrice) ?? 0)) / 100m),
        Total = details.Total / 100m,
        Address = null,
        Payments = details.Payments?.Select(x => Payment.FromRequest(x)).ToArray() ?? Array.Empty<Payment>(),
        Basket = Basket.FromRequest(details), // ZenmeTec.Spendgo.Client.Basket
      };
      // Currency and Address stay null and are omitted from the JSON.
      return o;
    }
    #region Order properties

    // A unique order ID.
    [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
    public string Id {  get; set; }

    // Facility — always 'instore'.
    [JsonProperty("source")]
    public string Source {  get; set; }

    // The loyalty transaction ID. This may be null/empty.
    [JsonProperty("transaction", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Transaction {  get; set; }

    // See OrderStatus{ Succeeded, Canceled }.
    [JsonProperty("status")]
    public string Status { get; set; }

    // Always 'regular'.
    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public string Type {  get; set; }

    // Such as 'takeout'.
    [JsonProperty("rendition", NullValueHandling = NullValueHandling.Ignore)]
    public string Rendition {  get; set; }
    
    // Currency; omitted.
    [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
    public string Currency {  get; set; }

    // The UTC order ISO date and time representation, such as '2014-06-23T15:43:48Z'.
    [JsonProperty("placed", NullValueHandling = NullValueHandling.Ignore)]
    public string Placed {  get; set; }

    // The UTC estimated fulfillment date and time, such as '2014-06-23T15:53:48Z'.
    [JsonProperty("wanted", NullValueHandling = NullValueHandling.Ignore)]
    public string Wanted {  get; set; }

    // Vendor.
    [JsonProperty("vendor")]
    public string Vendor {  get; set; }

    // Brand.
    [JsonProperty("brand")]
    public string Brand { get; set; }

    // Decimal subtotal.
    [JsonProperty("subtotal")]
    public decimal SubTotal {  get; set; }

    // Decimal tax.
    [JsonProperty("tax", NullValueHandling = NullValueHandling.Ignore)]
    public decimal? Tax {  get; set; }

    // Decimal tip.
    [JsonProperty("tip", NullValueHandling = NullValueHandling.Ignore)]
    public decimal? Tip {  get; set; }

    // Decimal delivery.
    [JsonProperty("delivery", NullValueHandling = NullValueHandling.Ignore)]
    public decimal? Delivery {  get; set; }

    // Decimal discount.
    [JsonProperty("discount")]
    public decimal Discount {  get; set; }

    // Decimal total.
    [JsonProperty("total")]
    public decimal Total {  get; set; }

    // Delivery address.
    [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
    public ClientAddress Address {  get; set; }

    // Payment tendered.
    [JsonProperty("payments", NullValueHandling = NullValueHandling.Ignore)]
    public Payment[] Payments {  get; set; }

    //Order cart.
    [JsonProperty("basket")]
    public Basket Basket {  get; set; }
    #endregion
  }

  // A loyalty reward reference (such as a coupon).
  public class RewardReference
  {
    // Reward identification type, such as 'coupon'.
    [JsonProperty("type")]
    public string Type {  get; set; }

    // Identifying unique code.
    [JsonProperty("code")]
    public string Code { get; set; }
  }

  // A loyalty reward (such as a discount).
  public class Reward
  {
    // Convert a Spendgo reward to VelbeTec's Discount structure.
    public DiscountList.DiscountT ToResponse()
    {
      // Reward Value is a decimal amount and the POS expects whole cents as a string, so 2.505
      // becomes "250" or "251" depending on Math.Round. Only the date-form expiry (NextExpiresOn)
      // is passed on.
      return new DiscountList.DiscountT()
      {
        Discount = this.Id,
        Description = this.Label,
        Type = LanvaliaEftDiscountType.Amount,
        Expiration = this.NextExpiresOn,
        Value = Math.Round(this.Value * 100).ToString(),
      };
    }

    // A loyalty program reward guid.
    [JsonProperty("id")]
    public string Id {  get; set; }

    /// <summary>
    /// The benefit issuer currency — USD, CAD, etc..
    /// </summary>
    [JsonProperty("currency")]
    public string Currency {  get; set; }

    /// <summary>
    /// The loyalty program offer.
    /// </summary>
    [JsonProperty("offer")]
    public string Offer { get; set; }

    /// <summary>
    /// An issuer-specific descriptive label.
    /// </summary>
    [JsonProperty("label")]
    public string Label { get; set; }

    // A decimal value in issuer currency.
    [JsonProperty("value")]
    public decimal Value {  get; set; }

    // An optional ISO 8601 date in Zulu time that expires the reward. The absence of a time implies the end of day in Zulu time.
    [JsonProperty("next_expires_on")]
    public string NextExpiresOn {  get; set; }

    // An optional ISO 8601 date and time in Zulu that expires the reward.
    [JsonProperty("next_expires_at")]
    public string NextExpiresAt {  get; set; }

    // An optional reference (used to display coupons).
    [JsonProperty("reference")]
    public RewardReference Reference {  get; set; }

    // Reward quantity, such as 2.
    [JsonProperty("quantity")]
    public decimal Quantity { get; set; }
  }

  // Used for marshalling Spendgo's list of rewards.
  public class RewardResponse
  {
    // Spendgo reward array.
    [JsonProperty("rewards")]
    public Reward[] Rewards {  get; set; }
  }

  // Spendgo basic error.
  public class GenericError
  {
    // Numeric error value of the payload.
    [JsonProperty("code")]
    public int Code {  get; set; }
    
    // Additional error payload.
    [JsonProperty("details")]
    public string Details {  get; set; }

    // A readable error message, such as 'Unprocessable Entity'.
    [JsonProperty("message")]
    public string Message {  get; set; }

    // The response status, such as 'error'.
    [JsonProperty("status")]
    public string Status { get; set; }
  }

  /// <summary>
  /// Error carried back to callers. Code stays 0 unless it came from a service error payload.
  /// </summary>
  public class Error
  {
    public Error(string msg)
    {
      this.Message = msg;
    }

    public Error(GenericError genErr)
    {
      // Uses Message when present and falls back to Details. The code is prefixed in brackets, as
      // in "[422] Unprocessable Entity".
      this.Message = $"[{genErr.Code}] {(string.IsNullOrEmpty(genErr.Message) ? genErr.Details : genErr.Message)}";
      this.Code = genErr.Code;
    }

    public Error(Exception ex)
    {
      this.Message = ex.Message;
    }

    public string Message {  get; set; }

    public int Code { get; set; }
  }
}
