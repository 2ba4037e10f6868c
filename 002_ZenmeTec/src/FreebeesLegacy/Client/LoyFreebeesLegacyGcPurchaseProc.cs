/*
 * Charges a gift card and reports the invoiced total. It shares its request type with the refund
 * handler, which passes true where this one passes false as the second constructor argument.
 * Transport errors and unapproved replies end with Result 0. Approval fills in Total, Amount, the
 * authorization number and both receipts.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	using ResponseBody = LoyFreebeesLegacyGcPurchase.ResponseBody;

    internal class LoyFreebeesLegacyGcPurchaseProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyGcPurchase(req, false).Send(req);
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
                // An invoice total of 30 gives a Total and Amount of 30; a reply without an
                // invoice gives 0.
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
