/*
 * Refunds an amount to a card by posting card, location and amount with a bearer token, then
 * parsing the reply as a RefundResponse.
 */
namespace ZenmeTec.AnyCard.Client
{
    internal class GcAnyCardRefund : GcAnyCardBase<RefundResponse>
    {

        /// <summary>
        /// Captured at construction, e.g. 500 cents becomes 5. Later changes to req.Amount do not
        /// affect this value.
        /// </summary>
        public GcAnyCardRefund(IVelbeTecRequest req)
            : base(req)
        {
            //The amount to refund is in cents, we need to convert.           
            Amount = (decimal)req.Amount / 100;
        }

        public decimal Amount { get; set; }

        public override (RefundResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "card="      + UrlEncode(Card)      
                      +"&locId="     + UrlEncode(LocationId)     
                      +"&amount="    + AmountEncode( Amount);
            var (status, body, headers, err) = Send( POST, "api_refund_transaction/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<RefundResponse>( status, body );
        }
    }
}
