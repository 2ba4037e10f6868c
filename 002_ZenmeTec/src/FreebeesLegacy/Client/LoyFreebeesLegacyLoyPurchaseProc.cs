/*
 * Runs a loyalty purchase and reports the bees paid and the points earned. A transport error or a
 * refused reply ends with Result 0 and a message. An approved reply fills in the totals, the
 * authorization number and both receipts. It sends the same request as the accumulation processor
 * but leaves the request amounts as given.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	using ResponseBody = LoyFreebeesLegacyLoyPurchase.ResponseBody;

    internal class LoyFreebeesLegacyLoyPurchaseProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyLoyPurchase(req, false).Send(req);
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
                // Total is the bees paid on the invoice, so 15 paid gives a Total and Amount of
                // 15; no invoice gives 0.
                resp.Total = bodyInstance.Invoice?.FreeBeesPaid ?? 0;
                resp.LoyPtsEarned = bodyInstance.Transaction?.GetTotalPointsAdded() ?? 0;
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
