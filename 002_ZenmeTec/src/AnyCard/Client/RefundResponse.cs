/*
 * Supplies the fixed receipt label "Refund" for a refund transaction response, whatever the
 * customer language.
 */
namespace ZenmeTec.AnyCard.Client
{
    public class RefundResponse : TransactionResponseBase, IReceiptableResponse
    {
        public string GetLabel(IVelbeTecRequest req)
        {
            return (LanvaliaEftCardLanguage)req.Language == LanvaliaEftCardLanguage.LANVALIA_EFT_CUSTOMER_LANGUAGE_ENGLISH ? "Refund" : "Refund";
        }
    }
}
