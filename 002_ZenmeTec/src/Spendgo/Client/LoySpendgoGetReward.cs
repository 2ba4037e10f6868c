/*
 * Two reward queries for one account that both return RewardResponse. The order variant POSTs an
 * order body, built from the request's order details, vendor and brand, to
 * /loyalty/accounts/{id}/orders/rewards. The store variant GETs /loyalty/accounts/{id}/rewards
 * with a store query parameter. Both return either the parsed body or the error from the base
 * Send.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoGetRewardsForOrder : LoySpendgoBase<RewardResponse>
    {
        /// <summary>
        /// Vendor and Brand come from LOY_UserId and LOY_Branch; the store variant below uses the
        /// same LOY_UserId as its store.
        /// </summary>
        public LoySpendgoGetRewardsForOrder( string card, IVelbeTecRequest req ) : base( req )
        {
            SpendgoId    = card;
            Vendor       = req.LOY_UserId;
            Brand        = req.LOY_Branch;
            OrderDetails = req.LOY_OrderDetails;
        }

        public string       SpendgoId    { get; set; }
        public string       Vendor       { get; set; }
        public string       Brand        { get; set; }
        public OrderDetails OrderDetails { get; set; }

        public override ValueTuple<RewardResponse,Error> Send( IVelbeTecRequest req )
        {
            string url = $"/loyalty/accounts/{System.Uri.EscapeDataString( SpendgoId )}/orders/rewards";

            // The POST body is the object built by Order.FromRequest from the captured order
            // details, vendor and brand.
            var (code, body, err) = Send( POST, url, null, Order.FromRequest( OrderDetails, Vendor, Brand ) );

            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                HttpStatusCode statusCode = code.GetValueOrDefault();
            }

            return ParseJson<RewardResponse>( body );
        }
    }


    internal class LoySpendgoGetRewardsForStore : LoySpendgoBase<RewardResponse>
    {
        public LoySpendgoGetRewardsForStore( string card, IVelbeTecRequest req ) : base( req )
        {
            SpendgoId = card;
            // The store id is the request's LOY_UserId, which is also the Vendor in the order
            // variant.
            Store     = req.LOY_UserId;
        }

        public string SpendgoId { get; set; }
        public string Store     { get; set; }

        public override ValueTuple<RewardResponse,Error> Send( IVelbeTecRequest req )
        {
            // Uri.EscapeDataString throws ArgumentNullException on null, so Store must be set; a
            // value like "a b" is sent as store=a%20b.
            string queryString = $"store={System.Uri.EscapeDataString( Store )}";
            string              url  = $"/loyalty/accounts/{System.Uri.EscapeDataString( SpendgoId )}/rewards" ;
            // The query string is passed separately from the path; the base Send joins the two.
            var (code, body, err)  = Send( GET, url, queryString, null)  ;

            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                HttpStatusCode statusCode = code.GetValueOrDefault();
            }

            return ParseJson<RewardResponse>( body );
        }
    }
}
