using System.Diagnostics.CodeAnalysis;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Token management
    /// </summary>
    internal class GcAnyCardStateProc : GcAnyCardProc
    {
        /// <summary>
        /// Refreshes the token unconditionally and reports Result 1 once a token is obtained.
        /// </summary>
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );
            var (state, err) = GetToken(req, pipeValues);
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }
            // Set "success" so that it can be interpreted similarly to the other implementation.
            resp.Result = 1;
        }
    }
}
