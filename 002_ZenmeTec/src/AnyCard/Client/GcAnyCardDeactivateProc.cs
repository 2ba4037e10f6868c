/*
 * Runs a card deactivation through WrapSend and, on success, marks the response successful and
 * builds receipts. Unlike the money operations, it sets no amounts or transaction number.
 */
namespace ZenmeTec.AnyCard.Client
{
    internal class GcAnyCardDeactivateProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var xact = new GcAnyCardDeactivate(req);
            var (data, err) = WrapSend<GcAnyCardDeactivate, DeactivateResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            resp.Result = 1;
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
