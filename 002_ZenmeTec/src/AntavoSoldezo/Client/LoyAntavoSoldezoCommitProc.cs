/*
 * Completes a purchase in two calls: a balance lookup first to get the card's tier, then a
 * purchase sent with that tier. A failure in either step sets the error message and stops; success
 * stores the transaction id and builds receipts.
 */
using Newtonsoft.Json;
using ZenmeTec.AntavoSoldezo.Translations;

namespace ZenmeTec.AntavoSoldezo.Client
{
    class LoyAntavoSoldezoCommitProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (bodyBalance, errBalance) = new LoyAntavoSoldezoBalance(req).Send(req);
            if (errBalance != null)
            {
                SetResponseFromError(req, resp, errBalance);
                return;
            }

            var (body, err) = new LoyAntavoSoldezoPurchase(bodyBalance.TierId, req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            resp.Result = 1;
            resp.NoTransaction = body.TransactionId;
            BuildReceipts(req, resp, body);
        }
    }
}
