/*
 * Reads a loyalty card's point balance and copies it into every points and total field of the
 * response. Success needs an approved reply that contains a card; otherwise the reply's message
 * becomes the error. Receipts are built only on success.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyLoyBalanceProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyLoyBalance(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (bodyInstance.IsApproved && bodyInstance.Card != null)
            {
                // set specifics
                resp.LoyPtsAvailable = bodyInstance.Card.TotalBalance ?? 0;
                // Each field below copies the same value. A total balance of 120 sets Total,
                // Amount, LoyPtsTotal and both dollar fields to 120, and a missing balance sets
                // them all to 0.
                resp.Total = resp.LoyPtsAvailable;
                resp.Amount = resp.Total;
                resp.LoyPtsTotal = resp.LoyPtsAvailable;
                resp.LoyPtsAvailableDollars = resp.LoyPtsAvailable;
                resp.LoyPtsTotalDollars = resp.LoyPtsAvailable;
                // Any nonzero SpendPointsIsAuthorized marks the points redeemable with 1; only 0
                // maps to 0.
                resp.LoyRedeemable = bodyInstance.Card.SpendPointsIsAuthorized == 0 ? 0 : 1;

                resp.Result = 1;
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
