/*
 * Answers a configuration request with success and a language-chosen message, without contacting
 * the server.
 */
namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Configuration process; always succeeds.
    /// </summary>
    internal class GcAnyCardConfigProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );
            resp.Result = 1;
            // Any language other than EN gets the French text.
            resp.Message = ( req.Language == LanvaliaLanguage.EN ? "SUCCESS" : "SUCC\u00C8S" );
        }
    }
}
