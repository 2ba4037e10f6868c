/*
 * Posts an order to a loyalty account at /loyalty/accounts/{id}/orders. The body is built by
 * Order.FromRequest from the order details, vendor and brand taken from the request. The reply's
 * transaction object (id, discount, status, message) is parsed into PostedResponseBody. For refund
 * and void statuses, the constructor first writes the request's transaction number into the order
 * details' LoyaltyTransactionId, so that number travels in the posted body.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoPostOrder : LoySpendgoBase<LoySpendgoPostOrder.PostedResponseBody>
    {
        /// <summary>
        /// The card argument becomes the path id; callers pass a member id or the literal "guest".
        /// </summary>
        public LoySpendgoPostOrder( string card, IVelbeTecRequest req ) : base( req )
        {
            SpendgoId    = card;
            Vendor       = req.LOY_UserId;
            Brand        = req.LOY_Branch;
            OrderDetails = req.LOY_OrderDetails;

            // Without order details the status switch is skipped and the order body is built from
            // null details.
            if( OrderDetails != null )
            {
                switch( OrderDetails.Status )
                {
                    // Only these six statuses take the request's NoTransaction; Paid, Completed
                    // and any other status keep whatever LoyaltyTransactionId they already hold.
                    case OrderDetails.StatusT.Refunding:
                    case OrderDetails.StatusT.Refunded:
                    case OrderDetails.StatusT.Voiding:
                    case OrderDetails.StatusT.Voided:
                    case OrderDetails.StatusT.VoidingRefund:
                    case OrderDetails.StatusT.VoidedRefund:
                        OrderDetails.LoyaltyTransactionId = req.NoTransaction;
                        break;
                }
            }
        }

        public string       SpendgoId    { get; set; }
        public string       Vendor       { get; set; }
        public string       Brand        { get; set; }
        public OrderDetails OrderDetails { get; set; }

        public class TransactionResponse
        {
            [JsonProperty("id"      )] public string  Id      { get; set; }
            [JsonProperty("discount")] public decimal Discount { get; set; }
            [JsonProperty("status"  )] public string  Status  { get; set; }
            [JsonProperty("message" )] public string  Message { get; set; }
        }

        public class PostedResponseBody
        {
            /// <summary>
            /// Transaction can be null when the reply lacks that key; the caller reads it with
            /// null-conditionals.
            /// </summary>
            [JsonProperty("transaction")] public TransactionResponse Transaction { get; set; }
        }

        public override ValueTuple<PostedResponseBody,Error> Send( IVelbeTecRequest req )
        {
            string            url  = $"/loyalty/accounts/{System.Uri.EscapeDataString(SpendgoId)}/orders"         ;
            var (code, body, err)  = Send( POST, url, null, Order.FromRequest( OrderDetails, Vendor, Brand ) );

            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                HttpStatusCode statusCode = code.GetValueOrDefault();
            }

            return ParseJson<PostedResponseBody>( body );
        }
    }
}
