/*
 * Runs a card activation. It resets the response, sends through WrapSend so a token is fetched or
 * refreshed as needed, and on success fills result, amounts, transaction number and receipts.
 */
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// No known constraints!
    /// </summary>
    internal class GcAnyCardActivateProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );
            
            var xact = new GcAnyCardActivate(req);
            var (data, err) = WrapSend<GcAnyCardActivate, ActivateResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            resp.Result = 1;
            resp.Total = (int)req.Amount; // Return the amount that was activated.
            resp.Amount = resp.Total;
            // TransactionId is a long, formatted into the string field.
            resp.NoTransaction = $"{data.TransactionId}";
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
