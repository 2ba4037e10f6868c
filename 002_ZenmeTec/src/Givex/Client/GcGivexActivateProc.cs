/*
 * Activates a card through the shared retrying send and maps the outcome onto the terminal
 * response. A send error, a null reply and an unsuccessful reply each end with result 0 through
 * the base helpers. Only success sets result 1, copies the requested amount into total and amount,
 * stores the server reference as the transaction number and prints receipts.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexActivateProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            var gc = new GcGivexActivate(req);
            var (activateRet, logonError) = this.WrapSend<GcGivexActivate, ActivateRequest, ActivateResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (activateRet == null)
            {
                SetResponseFromError(req, resp, new Error(tl.MSG_INTERNAL_ERROR));
                return;
            }
            
            // Treat as declined
            if (!activateRet.IsSuccess)
            {
                SetResponseFromDecline(req, resp, activateRet);
                return;
            }

            resp.Result = 1;
            resp.Total = req.Amount;
            resp.Amount = req.Amount;
            resp.NoTransaction = activateRet.Reference;
           
            MakeReceipts(req, resp, activateRet);
        }

    }
}
