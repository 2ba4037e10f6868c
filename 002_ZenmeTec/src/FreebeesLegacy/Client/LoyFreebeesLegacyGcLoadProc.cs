/*
 * Adds value to a gift card and reports the amount the server invoiced. The request object is
 * built from the incoming request, sent once, and its reply decides the response. A transport
 * error or an unapproved reply leaves Result at 0 with a message. Approval fills in the totals,
 * the transaction number and the receipts.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyGcLoadProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyGcLoad(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (bodyInstance.IsApproved)
            {
                // set specifics
                resp.Result = 1;
                // Total comes from the server's invoice, not from the requested amount; with no
                // invoice it is 0.
                resp.Total = bodyInstance.Invoice?.Total ?? 0;
                resp.Amount = resp.Total;
                resp.NoTransaction = bodyInstance.Invoice?.AuthorizationNo ?? string.Empty;

                BuildReceipts(req, resp, bodyInstance);
                return;
            }
            else
            {
                // otherwise set error
                SetResponseFromError(req, resp, new Error(bodyInstance.GetMessage(tl)));
            }
        }
    }
}
