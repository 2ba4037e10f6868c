/*
 * Reverses an earlier transaction identified by req.NoTransaction through WrapSend. On success it
 * sets Result 1 and builds receipts whose label depends on the original transaction type.
 */
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Reverses whatever transaction.
    /// </summary>
    internal class GcAnyCardReversalProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var xact = new GcAnyCardReverse(req);
            var (data, err) = WrapSend<GcAnyCardReverse, ReverseResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            // No amounts are set; the receipt shows the returned balance, if any.
            resp.Result = 1;
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
