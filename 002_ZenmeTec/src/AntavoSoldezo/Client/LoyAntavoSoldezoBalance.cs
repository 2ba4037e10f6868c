/*
 * Looks up a card's point balance with a GET to /pos-scan, passing the sanitised card number as a
 * query parameter, and maps the JSON reply to ResponseBody. The same body supplies the balance
 * lines printed on receipts.
 */
using System.Net;
using Newtonsoft.Json;
using ZenmeTec.AntavoSoldezo.Translations;

namespace ZenmeTec.AntavoSoldezo.Client
{
    class LoyAntavoSoldezoBalance : LoyAntavoSoldezoBase<LoyAntavoSoldezoBalance.ResponseBody>
    {
        /// <summary>
        /// Non-standard status codes that LoyAntavoSoldezoStateProc accepts as proof that the
        /// service answered.
        /// </summary>
        public const HttpStatusCode HTTP_CARD_NOT_FOUND = (HttpStatusCode)490;
        public const HttpStatusCode HTTP_INACTIVE_CARD = (HttpStatusCode)491;
        public const HttpStatusCode HTTP_ANTAVO_ERROR = (HttpStatusCode)499;
        public string Card { get; set; }

        public LoyAntavoSoldezoBalance(IVelbeTecRequest req) : base(req)
        {
            // Card is captured here at construction; Send uses this value, not the NoCard of the
            // req passed to it.
            Card = SanitiseCardNum(req.NoCard);
        }

        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (status, res, err) = Send(GET, "/pos-scan", CARDID_QUERY_PARAM + "=" + UrlEncode(Card), null);

            if (err != null)
            {
                return (null, err);
            }

            // Transport errors return before parsing; a reply that fails to deserialize comes back
            // as an Error from ParseJson.
            return ParseJson<ResponseBody>(res);
        }

        public class ResponseBody : IReceiptableResponse
        {
            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("spendable_points")]
            public decimal SpendablePoints { get; set; }

            [JsonProperty("value_points")]
            [JsonConverter(typeof(FormattedAmountConverter))]
            public FormattedAmount ValuePoints { get; set; }

            [JsonProperty("tier_id")]
            public string TierId { get; set; }

            public string GetTitle(ITranslations tl) => tl.TXT_CARD_INFO;
            /// <summary>
            /// Balance lookups carry no transaction, so BuildReceipts leaves out the transaction
            /// line.
            /// </summary>
            public string GetTransactionId() => null;

            public void PutCardExtras(ITranslations tl, EftProcessTools.TaggedReceiptBuilder builder) { }

            public void PutExtras(ITranslations tl, EftProcessTools.TaggedReceiptBuilder builder)
            {
                // Points are truncated to a whole number for printing, e.g. 120.9 prints as 120.
                builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE, ((int)SpendablePoints).ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                builder.AddLeftRight(tl.LBL_POINTS_SPENDABLE_VALUE, "$" + ValuePoints.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
            }
        }
    }
}
