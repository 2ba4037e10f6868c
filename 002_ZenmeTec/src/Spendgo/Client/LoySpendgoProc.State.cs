/*
 * Checks that the member lookup call succeeds, using only the request's search fields. It clears
 * NoCard, Phone and Email before the lookup, then reports Result 1 if no error comes back,
 * ignoring the member returned.
 */
namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoStateProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            // These fields are cleared on the request object itself, so they stay null after
            // Process returns.
            req.NoCard = null;
            req.Phone  = null;
            req.Email  = null;

            var findResult = new LoySpendgoFindMember( req ).Send( req );
            var err         = findResult.Item2;

            if( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            resp.Result = 1;
        }
    }
}
