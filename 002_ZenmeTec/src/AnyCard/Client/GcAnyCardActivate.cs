/*
 * Activates a card. The request posts card, location and amount as a query to the activation
 * endpoint with a bearer token, and the response carries the transaction fields plus a receipt
 * label.
 */
namespace ZenmeTec.AnyCard.Client
{
    public class ActivateResponse : TransactionResponseBase, IReceiptableResponse
    {
        public string GetLabel( IVelbeTecRequest req )
        {
            if ( req.Language == LanvaliaLanguage.EN )
                return ( "Activate" );

            return ( "Activate" );
        }
    }

    internal class GcAnyCardActivate : GcAnyCardBase<ActivateResponse>
    {
        /// <summary>
        /// Captures the amount once at construction, e.g. req.Amount 1250 cents becomes 12.50
        /// before AmountEncode formats it.
        /// </summary>
        public GcAnyCardActivate( IVelbeTecRequest req )
            : base(req)
        {
            //The amount to activate is in cents, we need to convert.           
            Amount = (decimal)req.Amount / 100;
        }

        public decimal Amount { get; set; }

        public override (ActivateResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "card="      + UrlEncode(Card)      
                      +"&locId="     + UrlEncode(LocationId)     
                      +"&amount="    + AmountEncode( Amount);
            // A transport error returns before any parsing; otherwise status and body go to
            // ParseJson.
            var (status, body, headers, err) = Send( POST, "api_activate_card/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<ActivateResponse>( status, body );
        }
    }
}
