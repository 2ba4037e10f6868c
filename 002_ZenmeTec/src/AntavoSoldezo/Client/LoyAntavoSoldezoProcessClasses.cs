/*
 * Sends loyalty purchase, refund, point-release and point-reserve calls and turns the replies into
 * typed results, some of which also write receipt lines. Each class's constructor reads the
 * sanitised card number, the transaction number and any other inputs from the request and stores
 * them. Its Send method then builds a JSON body from those stored fields, posts it through the
 * inherited Send to a fixed path, parses the reply with ParseJson and copies the local transaction
 * identifier onto the result. Amounts arrive as integer cents and are divided by 100m into
 * currency units before they go into any body. The purchase and refund replies implement
 * IReceiptableResponse so a receipt builder can print their point totals.
 */
using static ZenmeTec.EftProcessTools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ZenmeTec.AntavoSoldezo.Translations;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AntavoSoldezo.Client
{
    class LoyAntavoSoldezoPurchase : LoyAntavoSoldezoBase<LoyAntavoSoldezoPurchase.ResponseBody>
    {
        /// <summary>
        /// Integers cast to HttpStatusCode give codes that HttpStatusCode has no named member for.
        /// </summary>
        public const HttpStatusCode HTTP_EMPTY_ID = (HttpStatusCode)450;
        public const HttpStatusCode HTTP_ANTAVO_ERROR = (HttpStatusCode)451;
        /// <summary>
        /// Derived from the constant above: 451 + 1 = 452.
        /// </summary>
        public const HttpStatusCode HTTP_ANTAVO_MISSING_DATA = HTTP_ANTAVO_ERROR + 1;

        /// <summary>
        /// TransactionId and TierId are JsonIgnore, so they never come from the reply body; Send
        /// fills them in after parsing.
        /// </summary>
        public class ResponseBody : IReceiptableResponse
        {
            [JsonProperty("status")]
            public string Status { get; set; }
            [JsonIgnore]
            public string TransactionId { get; set; }
            [JsonIgnore]
            public string TierId { get; set; }

            [JsonProperty("earned_base_points")]
            public decimal EarnedBasePoints { get; set; }
            [JsonProperty("earned_bonus_points")]
            public decimal EarnedBonusPoints { get; set; }
            [JsonProperty("earned_total_points")]
            public decimal EarnedTotalPoints { get; set; }
            [JsonProperty("burned_points")]
            public decimal BurnedPoints { get; set; }
            [JsonProperty("spendable_points")]
            public decimal SpendablePoints { get; set; }
            [JsonProperty("value_points"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount ValuePoints { get; set; }

            public string GetTitle(ITranslations tl) => tl.TXT_ACCUMULATION;
            public string GetTransactionId() => TransactionId;

            public void PutCardExtras(ITranslations tl, TaggedReceiptBuilder builder)
            {
            }

            /// <summary>
            /// Each point value is cast to int before printing, which drops the fractional part
            /// toward zero, so 12.7 prints as "12". The base-points line, the spendable line and
            /// the value line are always added; the bonus, total and redeemed lines depend on the
            /// values.
            /// </summary>
            public void PutExtras(ITranslations tl, TaggedReceiptBuilder builder)
            {
                builder.AddLeftRight(tl.LBL_POINTS_EARNED, ((int)EarnedBasePoints).ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
                // We don't always get bonus point data
                if (EarnedBonusPoints != 0)
                    builder.AddLeftRight(tl.LBL_POINTS_BONUS_EARNED, ((int)EarnedBonusPoints).ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
                // The total line is added when there are bonus points or the total differs from
                // the base. With base 10, bonus 0 and total 10 it is skipped; with base 10, bonus
                // 0 and total 12 it is printed.
                if (EarnedBonusPoints != 0 || EarnedTotalPoints != EarnedBasePoints)
                    builder.AddLeftRight(tl.LBL_POINTS_TOTAL_EARNED, ((int)EarnedTotalPoints).ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);

                // The redeemed line appears only when some points were burned.
                if (BurnedPoints != 0)
                    builder.AddLeftRight(tl.LBL_POINTS_REDEEMED, ((int)BurnedPoints).ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
                builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE, ((int)SpendablePoints).ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
                // The text comes from FormattedAmount's own ToString, with "$" placed in front of
                // it.
                builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE_VALUE, "$" + ValuePoints.ToString(), ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
            }
        }

        /// <summary>
        /// One entry in the request's item list, built from an order item or one of its modifiers,
        /// with prices in currency units.
        /// </summary>
        public class Item
        {
            [JsonProperty("product_id")]
            public string ProductId { get; set; }
            [JsonProperty("product_name")]
            public string ProductName { get; set; }
            [JsonProperty("subtotal"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount Subtotal { get; set; }
            [JsonProperty("item_price"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount Price { get; set; }
            [JsonProperty("quantity")]
            public decimal Quantity { get; set; }
            [JsonProperty("is_root_item")]
            public bool IsRootItem { get; set; }
        }

        /// <summary>
        /// CouponCode and RedeemedLoyaltyValue use DefaultValueHandling.Ignore, so they are left
        /// out of the JSON when they equal their type's default. For CouponCode that default is
        /// null.
        /// </summary>
        public class RequestBody
        {
            [JsonProperty("bennyco_id_private")]
            public string CardId { get; set; }
            [JsonProperty("transaction_id")]
            public string TransactionId { get; set; }
            [JsonProperty("transaction_subtotal"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount TransactionSubtotal { get; set; }
            [JsonProperty("discount"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount DiscountTotal { get; set; }
            [JsonProperty("invoice_discount"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount InvoiceDiscount { get; set; }
            [JsonProperty("item_discount"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount ItemDiscount { get; set; }
            [JsonProperty("redeemed_loyalty_value", DefaultValueHandling = DefaultValueHandling.Ignore), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount RedeemedLoyaltyValue { get; set; }
            [JsonProperty("item_quantity")]
            public decimal ItemQuantityTotal { get; set; }
            [JsonProperty("store_name")]
            public string StoreName { get; set; }
            [JsonProperty("tier_id")]
            public string TierId { get; set; }
            [JsonProperty("service_used")]
            public string ServiceUsed { get; set; }
            [JsonProperty("coupon_code", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string CouponCode { get; set; }
            [JsonProperty("currency")]
            public string Currency { get; set; }
            [JsonProperty("items")]
            public Item[] Items { get; set; }
        }

        /// <summary>
        /// All request data is captured here, and Send works from these properties. The tier id
        /// comes from the caller rather than from the request.
        /// </summary>
        public LoyAntavoSoldezoPurchase(string tierId, IVelbeTecRequest req) : base(req)
        {
            Card = SanitiseCardNum(req.NoCard);
            TransactionId = TransactionNumFromRequest(req);
            Details = req.LOY_OrderDetails;

            TierId = tierId;
        }

        public string Card { get; set; }
        public string TransactionId { get; set; }
        public OrderDetails Details { get; set; }
        public string TierId { get; set; }

        /// <summary>
        /// Flattens an item and its modifiers depth-first into collected. An item is skipped if it
        /// is null, is already in visited, or is a discount item. A skipped discount item's
        /// modifiers are not walked either. The visited set also stops a loop if a modifier refers
        /// back to an item already seen.
        /// </summary>
        private void CollectItems(OrderDetails.ItemT item, List<Item> collected, HashSet<OrderDetails.ItemT> visited)
        {
            if (item == null || !visited.Add(item) || item.LanvaliaType == OrderDetails.ItemT.LanvaliaItemTypeT.DiscountItem)
                return;

            // ProductId falls back to ItemId when ExternalId is null or empty. Cents become units,
            // so a TotalPrice of 1250 gives a Subtotal of 12.50. An item is marked as a root item
            // only when its MealCount is above zero.
            collected.Add(new Item()
            {
                ProductId = String.IsNullOrEmpty(item.ExternalId) ? item.ItemId : item.ExternalId,
                ProductName = item.Name,
                Subtotal = new FormattedAmount
                {
                    Amount = item.TotalPrice / 100m
                },
                Price = new FormattedAmount
                {
                    Amount = item.UnitPrice / 100m
                },
                Quantity = item.Quantity,
                IsRootItem = item.MealCount > 0
            });

            // Modifiers are added after their parent, so the list holds each parent followed by
            // its modifiers.
            if (item.Modifiers?.Length > 0)
                foreach (var mod in item.Modifiers)
                    CollectItems(mod, collected, visited);
        }

        /// <summary>
        /// Flattens the order's items, works out the discount totals from the order details, posts
        /// the purchase and attaches the transaction and tier ids to the parsed reply.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var items = new List<Item>();
            var seen = new HashSet<OrderDetails.ItemT>();

            if (Details.Items?.Length > 0)
            {
                foreach (var x in Details.Items)
                    CollectItems(x, items, seen);
            }

            // Only top-level discount items are summed here, because modifiers are not searched.
            // The result is 0 when Items is null.
            var itemDisc = Details.Items?.Where(x => x.LanvaliaType == OrderDetails.ItemT.LanvaliaItemTypeT.DiscountItem).Sum(x => x.TotalPrice) ?? 0;
            var invDisc = Details.DiscountTotal;

            // TransactionSubtotal adds DiscountTotal back onto SubTotal, so 900 and 100 give
            // 10.00. DiscountTotal is the item discounts plus the invoice discount, so 200 and 100
            // give 3.00. RedeemedLoyaltyValue sums the loyalty-tender payments. ItemQuantityTotal
            // counts only root items and items with a non-zero unit price. For a root burger with
            // quantity 1, a free modifier with quantity 1 and a 0.50 modifier with quantity 2, it
            // is 3. CouponCode takes the PLU of the first top-level discount item, and is null
            // when there is none.
            var (status, body, err) = Send(POST, "/pos-purchase", body: new RequestBody
            {
                CardId = Card,
                TransactionId = TransactionId,
                TransactionSubtotal = new FormattedAmount { Amount = (Details.SubTotal + Details.DiscountTotal) / 100m },
                DiscountTotal = new FormattedAmount { Amount = (itemDisc + invDisc) / 100m },
                InvoiceDiscount = new FormattedAmount { Amount = invDisc / 100m },
                ItemDiscount = new FormattedAmount { Amount = itemDisc / 100m },
                RedeemedLoyaltyValue = new FormattedAmount { Amount = Details.Payments?.Where(x => x.Tender == OrderDetails.TenderTypeT.Loyalty).Sum(x => x.Amount / 100m) ?? 0m },
                ItemQuantityTotal = items?.Where(x => x.IsRootItem || x.Price.Amount != decimal.Zero).Sum(x => x.Quantity) ?? 0m,
                StoreName = AccountId,
                TierId = TierId,
                ServiceUsed = Details.OrderingModeName,
                CouponCode = Details.Items?.Where(x => x.LanvaliaType == OrderDetails.ItemT.LanvaliaItemTypeT.DiscountItem).FirstOrDefault()?.PLU,
                Currency = Details.CurrencyCode,
                Items = items.ToArray()
            });

            // The HTTP status is not inspected here. Any reply that arrives without an error is
            // parsed as a ResponseBody.
            if (err != null) return (null, err);

            var (res, err2) = ParseJson<ResponseBody>(body);
            if (res != null)
            {
                // These ids are set only when parsing produced an object. A parse error is
                // returned alongside whatever res holds.
                res.TransactionId = TransactionId;
                res.TierId = TierId;
            }
            return (res, err2);
        }
    }

    class LoyAntavoSoldezoRefund : LoyAntavoSoldezoBase<LoyAntavoSoldezoRefund.ResponseBody>
    {
        public const HttpStatusCode HTTP_ALREADY_REFUNDED = (HttpStatusCode)260;
        public const HttpStatusCode HTTP_ANTAVO_ERROR = (HttpStatusCode)469;

        /// <summary>
        /// The point fields are nullable, so a reply that leaves them out simply prints fewer
        /// lines.
        /// </summary>
        public class ResponseBody : IReceiptableResponse
        {
            [JsonProperty("status")]
            public string Status { get; set; }
            [JsonIgnore]
            public string TransactionId { get; set; }
            [JsonProperty("spendable_points")]
            public decimal? SpendablePoints { get; set; }
            [JsonProperty("value_points"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount? ValuePoints { get; set; }

            public string GetTitle(ITranslations tl) => tl.TXT_REFUND;
            public string GetTransactionId() => TransactionId;

            public void PutCardExtras(ITranslations tl, TaggedReceiptBuilder builder)
            {
            }

            public void PutExtras(ITranslations tl, TaggedReceiptBuilder builder)
            {
                // The (int?) cast truncates the fraction, and the interpolation prints nothing
                // extra because the line is only added when a value exists.
                if (SpendablePoints.HasValue) builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE, $"{(int?)SpendablePoints}", ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
                // Unlike the purchase receipt, this prints the raw decimal Amount rather than
                // FormattedAmount's ToString.
                if (ValuePoints.HasValue) builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE_VALUE, "$" + ValuePoints.Value.Amount, ReceiptPartSize.NORMAL, ReceiptPartColor.NORMAL);
            }
        }

        public class RequestBody
        {
            [JsonProperty("bennyco_id_private")]
            public string CardId { get; set; }
            [JsonProperty("transaction_id")]
            public string TransactionId { get; set; }
        }

        public LoyAntavoSoldezoRefund(IVelbeTecRequest req) : base(req)
        {
            Card = SanitiseCardNum(req.NoCard);
            TransactionId = TransactionNumFromRequest(req);
        }

        public string Card { get; set; }
        public string TransactionId { get; set; }

        /// <summary>
        /// Posts the refund. Any status other than OK, including a missing one, is treated as a
        /// failure and the body is parsed as a GenericError. Only an OK reply is parsed as a
        /// ResponseBody and given the transaction id.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (actualHttpStatus, responseBodyString, err) = Send(POST, "/pos-refund", body: new RequestBody
            {
                CardId = Card,
                TransactionId = TransactionId
            });

            if (err != null) return (null, err);
            if (!actualHttpStatus.HasValue || actualHttpStatus != HttpStatusCode.OK)
            {
                // genericBody can be null when the body does not parse as a GenericError, and it
                // is passed on to the message builder as it is.
                var (genericBody, unparseableErr) = ParseJson<GenericError>(responseBodyString);
                return (null, GetMessageFromGenericError(actualHttpStatus, "", genericBody));
            }

            var (resBody, parseErr) = ParseJson<ResponseBody>(responseBodyString);
            if (resBody != null)
                resBody.TransactionId = TransactionId;
            return (resBody, parseErr);
        }
    }

    class LoyAntavoSoldezoReleasePoints : LoyAntavoSoldezoBase<LoyAntavoSoldezoReleasePoints.ResponseBody>
    {
        public const HttpStatusCode HTTP_TRANSACTION_NOT_FOUND = (HttpStatusCode)470;
        /// <summary>
        /// Derived from the purchase constants: 470 + (451 − 450).
        /// </summary>
        public const HttpStatusCode HTTP_ALREADY_RELEASED = HTTP_TRANSACTION_NOT_FOUND + (LoyAntavoSoldezoPurchase.HTTP_ANTAVO_ERROR - LoyAntavoSoldezoPurchase.HTTP_EMPTY_ID); // 471
        /// <summary>
        /// 471 + 8 = 479.
        /// </summary>
        public const HttpStatusCode HTTP_ANTAVO_ERROR = HTTP_ALREADY_RELEASED + 8;

        public class RequestBody
        {
            [JsonProperty("bennyco_id_private")]
            public string CardId { get; set; }
            [JsonProperty("transaction_id")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// This reply carries no transaction id and implements no receipt interface, so it prints
        /// nothing.
        /// </summary>
        public class ResponseBody
        {
            [JsonProperty("status")]
            public string Status { get; set; }
            [JsonProperty("spendable_points")]
            public decimal SpendablePoints { get; set; }
        }

        public LoyAntavoSoldezoReleasePoints(IVelbeTecRequest req) : base(req)
        {
            Card = SanitiseCardNum(req.NoCard);
            TransactionId = TransactionNumFromRequest(req);
        }

        public string Card { get; set; }
        public string TransactionId { get; set; }

        /// <summary>
        /// Returns the parse result directly without checking the HTTP status.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (status, body, err) = Send(POST, "/pos-release-points", body: new RequestBody
            {
                CardId = Card,
                TransactionId = TransactionId
            });
            if (err != null) return (null, err);

            return ParseJson<ResponseBody>(body);
        }
    }

    class LoyAntavoSoldezoReservePoints : LoyAntavoSoldezoBase<LoyAntavoSoldezoReservePoints.ResponseBody>
    {
        public const HttpStatusCode HTTP_NOT_ENOUGH_POINTS = (HttpStatusCode)480;
        /// <summary>
        /// 480 + 9 = 489.
        /// </summary>
        public const HttpStatusCode HTTP_ANTAVO_ERROR = HTTP_NOT_ENOUGH_POINTS + 9;

        public class ResponseBody
        {
            [JsonProperty("status")]
            public string Status { get; set; }
            [JsonIgnore]
            public string TransactionId { get; set; }
            [JsonProperty("reserved_points")]
            public decimal ReservedPoints { get; set; }
            [JsonProperty("value_reserved_points"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount ValueReservedPoints { get; set; }
        }

        public class RequestBody
        {
            [JsonProperty("bennyco_id_private")]
            public string CardId { get; set; }
            [JsonProperty("value_reserved_points"), JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount ValueReservedPoints { get; set; }
            [JsonProperty("transaction_id")]
            public string TransactionId { get; set; }
        }

        /// <summary>
        /// req.Amount is in cents, so 1500 reserves a value of 15.00.
        /// </summary>
        public LoyAntavoSoldezoReservePoints(IVelbeTecRequest req) : base(req)
        {
            Card = SanitiseCardNum(req.NoCard);
            Amount = (decimal)req.Amount / 100m;
            TransactionId = TransactionNumFromRequest(req);
        }

        public string Card { get; set; }
        public decimal Amount { get; set; }
        public string TransactionId { get; set; }

        /// <summary>
        /// Sends the stored amount as value_reserved_points and copies the transaction id onto a
        /// successfully parsed reply.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (status, body, err) = Send(POST, "/pos-reserve-points", body: new RequestBody
            {
                CardId = Card,
                ValueReservedPoints = new FormattedAmount { Amount = Amount },
                TransactionId = TransactionId
            });
            if (err != null) return (null, err);

            var (resBody, parseErr) = ParseJson<ResponseBody>(body);
            if (resBody != null)
                resBody.TransactionId = TransactionId;
            return (resBody, parseErr);
        }
    }
}
