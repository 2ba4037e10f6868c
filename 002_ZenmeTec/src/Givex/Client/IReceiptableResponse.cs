/*
 * Contract for a Givex response that writes itself onto a receipt: label, transaction id, body and
 * approval result, localized through the Givex translations.
 */
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    interface IReceiptableResponse
    {
        string GetLabel(ITranslations tl, IVelbeTecRequest req);
        string GetTransactionId(ITranslations tl, IVelbeTecRequest req);
        void PutBody(ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder);
        (bool? Approved, string? Code, string? Message) GetResult();
    }
}
