/*
 * Adds value to a card. It posts card, location and amount, without a PIN, to the reload endpoint
 * with a bearer token, and parses a transaction response that also labels the receipt.
 */
namespace ZenmeTec.AnyCard.Client
{
    public class ReloadResponse : TransactionResponseBase, IReceiptableResponse
    {
        public string GetLabel( IVelbeTecRequest req )
        {
            if ( req.Language == LanvaliaLanguage.EN )
                return ( "Reload" );

            return ( "Reload" );
        }
    }

    internal class GcAnyCardReload : GcAnyCardBase<ReloadResponse>
    {
        /// <summary>
        /// Captured at construction, e.g. req.Amount 2000 cents is sent as 20.
        /// </summary>
        public GcAnyCardReload( IVelbeTecRequest req )
            : base(req)
        {
            //The amount to reload is in cents, we need to convert.           
            Amount = (decimal)req.Amount / 100;
        }

        public decimal Amount { get; set; }

        public override (ReloadResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "card="      + UrlEncode(Card)      
                      +"&locId="     + UrlEncode(LocationId)     
                      +"&amount="    + AmountEncode( Amount);
            // Transport errors return before parsing; otherwise status and body go to ParseJson.
            var (status, body, headers, err) = Send( POST, "api_reload_card/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<ReloadResponse>( status, body );
        }
    }
}
