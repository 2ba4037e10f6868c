/*
 * Voids a gift card transaction by sending one void request. When the void is approved, the
 * response takes the authorization number and the receipts. Transport errors and refusals leave
 * Result at 0 with a message. No amount is copied into the response.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyGcVoidProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyGcVoid(req).Send(req);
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
                // An approved reply without an invoice still succeeds, with an empty transaction
                // number.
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
