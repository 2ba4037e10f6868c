/*
 * Runs a refund through WrapSend. On success it reports the requested cents as Total and Amount,
 * the server's transaction id and receipts; on error only the error fields are set.
 */
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    internal class GcAnyCardRefundProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var xact = new GcAnyCardRefund(req);
            // Token fetching, and the single retry after an authentication failure, happen inside
            // WrapSend.
            var (data, err) = WrapSend<GcAnyCardRefund, RefundResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            resp.Result = 1;
            resp.Total = (int)req.Amount; // Return the amount that was refunded.
            resp.Amount = resp.Total;
            resp.NoTransaction = $"{data.TransactionId}";
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
