/*
 * Records a loyalty accumulation by sending a loyalty purchase with both request amounts forced to
 * zero. An approved reply supplies the points added and the bees paid. A failure of either kind
 * leaves Result at 0 with a message.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	using ResponseBody = LoyFreebeesLegacyLoyPurchase.ResponseBody;

    internal class LoyFreebeesLegacyLoyAccumulationProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // The zeroing happens before the purchase request is constructed, so anything it takes
            // from the request sees 0, and any purchase title line on the receipt shows a zero
            // amount.
            req.Amount = 0;
            req.Amount2 = 0;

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
                // Total is the bees paid on the reply's invoice, or 0 when there is no invoice.
                resp.Total = bodyInstance.Invoice?.FreeBeesPaid ?? 0;
                // Points earned come from the reply's transaction; a missing transaction gives 0.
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
