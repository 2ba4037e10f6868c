/*
 * Voids by sending a refund request; on success receipts are built from the refund reply, and on
 * failure only the error message is set.
 */
using Newtonsoft.Json;
using ZenmeTec.AntavoSoldezo.Translations;

namespace ZenmeTec.AntavoSoldezo.Client
{
    class LoyAntavoSoldezoVoidProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (body, err) = new LoyAntavoSoldezoRefund(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            resp.Result = 1;
            BuildReceipts(req, resp, body);
        }
    }
}
