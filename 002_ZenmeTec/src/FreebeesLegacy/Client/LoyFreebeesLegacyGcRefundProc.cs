/*
 * Refunds a gift card by flipping the sign of the request amount and then sending the purchase
 * request with its second argument set to true. The reply's invoice total is negated again on its
 * way into the response. Errors and refusals follow the same path as a purchase.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	using ResponseBody = LoyFreebeesLegacyGcPurchase.ResponseBody;

    internal class LoyFreebeesLegacyGcRefundProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);
            // The request itself is changed before sending, so the purchase request and the
            // receipts built later both see the negated amount; 25 becomes -25.
            req.Amount = -req.Amount;

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyGcPurchase(req, true).Send(req);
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
                // Negating the invoice total turns 25 into -25; a reply with no invoice gives 0.
                resp.Total = -(bodyInstance.Invoice?.Total ?? 0);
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
