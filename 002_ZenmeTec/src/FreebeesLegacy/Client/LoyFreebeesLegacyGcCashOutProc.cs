/*
 * Empties a gift card and reports the amount removed as an approved result, or fills the response
 * with an error when the send fails or the server declines.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyGcCashOutProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (body, error) = new LoyFreebeesLegacyGcEmpty(req).Send(req);

            if (error is not null)
            {
                SetResponseFromError(req, resp, error);
                return;
            }

            ITranslations tl = Translations.Translation.For(req.Language.As<LanvaliaEftCardLanguage>());
            if (!body.IsApproved)
            {
                SetResponseFromError(req, resp, new Error(body.GetMessage(tl)));
                return;
            }

            resp.Result = (int)EftProcessResult.APPROVED;
            // The removed amount is old minus new balance: OldBalance 2500 and NewBalance 0 give
            // 2500. A missing Transaction or balance yields 0.
            resp.Total = body.Transaction?.OldBalance - body.Transaction?.NewBalance ?? 0;
            resp.Amount = resp.Total;
            resp.NoTransaction = body.Invoice?.AuthorizationNo ?? string.Empty;
            BuildReceipts(req, resp, body);
        }
    }
}
