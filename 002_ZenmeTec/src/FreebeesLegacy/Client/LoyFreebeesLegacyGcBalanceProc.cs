/*
 * Looks up a gift card balance and copies it into the response's Total and Amount. The flow is
 * init, send, then branch. Transport errors pass straight through, while success needs both
 * approval and a card element in the reply.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyGcBalanceProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyGcBalance(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            // An approved reply with no card element falls into the error branch, so the message
            // then comes from GetMessage.
            if (bodyInstance.IsApproved && bodyInstance.Card != null)
            {
                // set specifics
                resp.Total = bodyInstance.Card.Balance;
                // Amount mirrors Total, so a card balance of 40 sets both to 40.
                resp.Amount = resp.Total;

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
