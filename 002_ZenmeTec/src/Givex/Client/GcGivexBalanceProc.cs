/*
 * Reads a card balance through the shared send path and reports it. Send errors and declines go
 * through the base helpers. On success both total and amount carry the balance returned by the
 * server rather than any request amount, and then receipts are built.
 */
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexBalanceProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            var gc = new GcGivexBalance(req);
            var (balance, logonError) = this.WrapSend<GcGivexBalance, BalanceRequest, BalanceResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }
            
            // Treat as declined
            if (!balance.IsSuccess)
            {
                SetResponseFromDecline(req, resp, balance);
                return;
            }

            resp.Result = 1;
            resp.Total = balance.Balance;
            resp.Amount = balance.Balance;

            MakeReceipts(req, resp, balance);
        }
    }
}
