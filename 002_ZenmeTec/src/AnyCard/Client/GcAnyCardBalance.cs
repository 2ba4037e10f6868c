/*
 * Queries a card balance with a GET carrying card and PIN, and maps the JSON reply into
 * BalanceResponse, whose BALANCE string is parsed by FormattedAmountConverter. The response also
 * supplies receipt content: a label, no transaction id, and a reloadable or not-reloadable line.
 */
using System;

namespace ZenmeTec.AnyCard.Client
{
    public class BalanceResponse : ResponseBase, IReceiptableResponse
    {
        /// <summary>
        /// Kept as a string; only a case-insensitive "true" counts as reloadable.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RELOADABLE")]
        public string Reloadable { get; set; }
        [Newtonsoft.Json.JsonProperty("BALANCE")]
        [Newtonsoft.Json.JsonConverter(typeof(FormattedAmountConverter))]
        public FormattedAmount Balance { get; set; }   

        public FormattedAmount GetBalance()
        {
            return Balance;
        }

        public string GetLabel( IVelbeTecRequest req )
        {
            if ( req.Language == LanvaliaLanguage.EN )
                return ( "Balance" );

            return ( "Balance" );
        }

        /// <summary>
        /// Null makes MakeReceipts leave out the transaction line.
        /// </summary>
        public string GetTransactionId()
        {
            return null;
        }

        public void PutCardExtras( IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder )
        {
            // Any other value, including null, prints the not-reloadable text. The French text is
            // used only when Language is FR.
            if ( Reloadable?.ToLowerInvariant() == "true" )
                builder.AddLeftRight( "", req.Language == LanvaliaLanguage.FR ? "RECHARGEABLE" : "RELOADABLE", EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
            else
                builder.AddLeftRight( "", req.Language == LanvaliaLanguage.FR ? "NON-RECHARGEABLE" : "NOT RELOADABLE", EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
        }
    }

    internal class GcAnyCardBalance : GcAnyCardBase<BalanceResponse>
    {
        public GcAnyCardBalance( IVelbeTecRequest req )
            : base(req)
        {
        }

        /// <summary>
        /// Unlike the money operations, sends no location id and no amount.
        /// </summary>
        public override (BalanceResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "card="      + UrlEncode(Card)      
                      +"&pin="       + UrlEncode(PIN);       
            var (status, body, headers, err) = Send( GET, "api_check_balance/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<BalanceResponse>( status, body );
        }
    }
}
