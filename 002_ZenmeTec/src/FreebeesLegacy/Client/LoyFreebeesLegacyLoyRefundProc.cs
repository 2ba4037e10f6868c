/*
 * Refunds loyalty value in one of two ways, depending on whether the request names an earlier
 * transaction. Without a transaction number, it flips the sign of the amount, sends a negative
 * loyalty purchase and negates the reported total. With a transaction number, it sends a
 * referenced refund and reports the total as received. Both branches fill in the same response
 * fields and build receipts.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	using RefundBody = LoyFreebeesLegacyLoyRefund.ResponseBody;
	using ReversalBody = LoyFreebeesLegacyLoyPurchase.ResponseBody;

    internal class LoyFreebeesLegacyLoyRefundProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // The translations are loaded before the branch because both paths use them for
            // refusal messages.
            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);

            // init 
            InitResponse(req, resp);


			// An empty or null transaction number selects the manual path.
			if (string.IsNullOrEmpty(req.NoTransaction))
			{
				// Freebees has no reference transaction, so this is a manual refund
				req.Amount = -req.Amount;
				// The negated amount stays on the request, so the receipts built below see it too;
				// 20 is sent as -20.
				var (bodyInstance1, err1) = new LoyFreebeesLegacyLoyPurchase(req, true).Send(req);
				if (err1 != null)
				{
					SetResponseFromError(req, resp, err1);
					return;
				}

				if (!bodyInstance1.IsApproved)
				{
					// otherwise set error
					SetResponseFromError(req, resp, new Error(bodyInstance1.GetMessage(tl)));
					return;
				}

				resp.Result = 1;
				// The bees paid are negated here, so 20 becomes -20, while the referenced path
				// below keeps the server's sign.
				resp.Total = -(bodyInstance1.Invoice?.FreeBeesPaid ?? 0);
				resp.LoyPtsEarned = bodyInstance1.Transaction?.GetTotalPointsAdded() ?? 0;
				resp.Amount = resp.Total;
				resp.NoTransaction = bodyInstance1.Invoice?.AuthorizationNo ?? string.Empty;

				BuildReceipts(req, resp, bodyInstance1);
				return;
			}

			// Freebees has a reference transaction, so we can reference it in the refund
			var (bodyInstance, err) = new LoyFreebeesLegacyLoyRefund(req).Send(req);
			if (err != null)
			{
				SetResponseFromError(req, resp, err);
				return;
			}

			if (!bodyInstance.IsApproved)
			{
				// otherwise set error
				SetResponseFromError(req, resp, new Error(bodyInstance.GetMessage(tl)));
				return;
			}

			resp.Result = 1;
			// This branch makes no sign change: the value is taken as the refund reply reports it,
			// or 0 with no invoice.
			resp.Total = bodyInstance.Invoice?.FreeBeesPaid ?? 0;
			resp.LoyPtsEarned = bodyInstance.Transaction?.GetTotalPointsAdded() ?? 0;
			resp.Amount = resp.Total;
			resp.NoTransaction = bodyInstance.Invoice?.AuthorizationNo ?? string.Empty;

			BuildReceipts(req, resp, bodyInstance);
			return;
        }
    }
}
