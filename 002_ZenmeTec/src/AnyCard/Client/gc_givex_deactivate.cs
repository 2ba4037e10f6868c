/*
 * Deactivates a gift card and returns the result as a response that can be printed on a receipt.
 * Send posts the card and location with the stored token as authorisation. It hands back any
 * transport error as is, and otherwise parses the JSON reply into a DeactivateResponse, which
 * supplies a label but no balance, transaction id or extra receipt lines.
 */
using static ZenmeTec.EftProcessTools;

namespace ZenmeTec.AnyCard.Client
{
    internal class GcAnyCardDeactivate : GcAnyCardBase<DeactivateResponse>
    {
        public GcAnyCardDeactivate(IVelbeTecRequest req):
            base(req)
        {
        }

        public override (DeactivateResponse, Error) Send(IVelbeTecRequest req)
        {
            // Both values are URL-encoded so an & or = inside them cannot break the form fields.
            string payload = $"card={UrlEncode(Card)}&locId={UrlEncode(LocationId)}";
            var (statusCode, respJson, _, error) =
                Send(POST, "api_void_card/", payload, new EmptyContent(), new TokenAuthorisation(Token));

            if (error != null)
            {
                return (null, error);
            }

            return ParseJson<DeactivateResponse>(statusCode, respJson);
        }
    }

    public class DeactivateResponse : ResponseBase, IReceiptableResponse
    {
        public FormattedAmount GetBalance()
        {
            return null;
        }

        public string GetLabel(IVelbeTecRequest req)
        {
            return (LanvaliaEftCardLanguage)req.Language == LanvaliaEftCardLanguage.LANVALIA_EFT_CUSTOMER_LANGUAGE_ENGLISH ? "Deactivate" : "Deactivate";
        }

        public string GetTransactionId()
        {
            return null;
        }

        public void PutCardExtras(IVelbeTecRequest req, TaggedReceiptBuilder builder)
        {
            // Nothing
        }
    }
}
