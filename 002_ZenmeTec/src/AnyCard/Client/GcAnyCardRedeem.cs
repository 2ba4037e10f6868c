/*
 * Redeems value from a card. It posts card, PIN, location and amount to the redemption endpoint
 * with a bearer token, and parses a transaction response that also labels the receipt.
 */
namespace ZenmeTec.AnyCard.Client
{
    public class RedeemResponse : TransactionResponseBase, IReceiptableResponse
    {
        public string GetLabel( IVelbeTecRequest req )
        {
            if ( req.Language == LanvaliaLanguage.EN )
                return ( "Redeem" );

            return ( "Redeem" );
        }
    }

    internal class GcAnyCardRedeem : GcAnyCardBase<RedeemResponse>
    {
        /// <summary>
        /// The amount is read from req only here, so req.Amount must already be final when this
        /// object is built. For example, 1250 cents becomes 12.50.
        /// </summary>
        public GcAnyCardRedeem( IVelbeTecRequest req )
            : base(req)
        {
            //The amount to redeem is in cents, we need to convert.           
            Amount = (decimal)req.Amount / 100;
        }

        public decimal Amount { get; set; }
        public decimal OrderTotal { get; set; } // Not supported.
        public string OrderDetails { get; set; } // Not supported.

        public override (RedeemResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "card="      + UrlEncode(Card)      
                      +"&pin="       + UrlEncode(PIN)       
                      +"&locId="     + UrlEncode(LocationId)     
                      +"&amount="    + AmountEncode( Amount);
            // Unlike activate and reload, the PIN is part of this query.
            var (status, body, headers, err) = Send( POST, "api_redeem_card/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<RedeemResponse>( status, body );
        }
    }
}
