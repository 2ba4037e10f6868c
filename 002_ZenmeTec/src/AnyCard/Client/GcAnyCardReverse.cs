/*
 * Reverses a transaction by posting its id to the reversal endpoint with a bearer token. The reply
 * carries only status, message and an optional balance. It supplies receipt content: a label
 * chosen from the original transaction type, no transaction id line and no card extras.
 */
namespace ZenmeTec.AnyCard.Client
{
    public class ReverseResponse : ResponseBase, IReceiptableResponse
    {
        [Newtonsoft.Json.JsonProperty("BALANCE")]
        [Newtonsoft.Json.JsonConverter(typeof(FormattedAmountConverter))]
        public FormattedAmount Balance { get; set; }   

        public FormattedAmount GetBalance()
        {
            return Balance;
        }

        public string GetLabel( IVelbeTecRequest req )
        {
            bool english = (req.Language == LanvaliaLanguage.EN);
            // OriginalTransactionType is cast to the enum. Redemption and forced redemption share
            // a label, and any unlisted value falls through to plain "Reverse".
            switch ( (LanvaliaEftTypeTransaction)req.OriginalTransactionType ) {
                case LanvaliaEftTypeTransaction.GcRedemption:
                case LanvaliaEftTypeTransaction.GcForcedRedemption:
                    return ( english ? "Reverse redeem" : "Reverse redeem" );

                case LanvaliaEftTypeTransaction.GcRefund:
                    return ( english ? "Reverse refund" : "Reverse refund" );

                case LanvaliaEftTypeTransaction.GcReload:
                    return ( english ? "Reverse reload" : "Reverse reload" );

                case LanvaliaEftTypeTransaction.GcActivation:
                    return ( english ? "Reverse activate" : "Reverse activate" );

                case LanvaliaEftTypeTransaction.GcDeactivate:
                    return ( english ? "Reverse deactivate" : "Reverse deactivate" );

                default:
                    return ( english ? "Reverse" : "Reverse" );
            }
        }

        /// <summary>
        /// Null makes MakeReceipts leave out the transaction line.
        /// </summary>
        public string GetTransactionId()
        {
            return null;
        }

        /// <summary>
        /// Empty, so the receipt adds nothing after the masked card line.
        /// </summary>
        public void PutCardExtras( IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder )
        {

        }
    }

    internal class GcAnyCardReverse : GcAnyCardBase<ReverseResponse>
    {
        public GcAnyCardReverse( IVelbeTecRequest req )
            : base(req)
        {
            // The id to reverse is read from the request's NoTransaction once, at construction.
            TransNo = req.NoTransaction;
        }

        public string TransNo { get; set; }

        public override (ReverseResponse, Error) Send( IVelbeTecRequest req )
        {
            // Only the transaction id is sent, with no card, PIN or amount.
            var query = "transId="      + UrlEncode(TransNo);
            var (status, body, headers, err) = Send( POST, "api_reverse_transaction/", query, new EmptyContent(), new TokenAuthorisation(Token) );
            if ( err != null )
                return (null, err);
            return ParseJson<ReverseResponse>( status, body );
        }
    }
}
