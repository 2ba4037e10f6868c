/*
 * Base for every request handler. Subclasses implement Process, and most call InitResponse first
 * and SetResponseFromError on any failed step.
 */
using Newtonsoft.Json;

namespace ZenmeTec.Spendgo.Client
{
    internal abstract class LoySpendgoProc
    {
        public abstract void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues );

        /// <summary>
        /// Copies acquirer and transaction type, and preloads failure defaults: Result 0, Code 0,
        /// empty message.
        /// </summary>
        protected void InitResponse( IVelbeTecRequest req, IVelbeTecResponse resp )
        {
            resp.Acquirer        = req.Acquirer        ;
            resp.TransactionType = req.TransactionType ;
            resp.Result          = 0                   ;
            resp.Code            = 0                   ;
            resp.Message         = ""                  ;
        }

        protected void SetResponseFromError( IVelbeTecRequest req, IVelbeTecResponse resp, Error err )
        {
            // A null error leaves the response unchanged.
            if( err == null ) return;

            resp.Result  = 0                      ;
            // A null message is stored as an empty string; the code is copied as is.
            resp.Message = err.Message   ?? ""    ;
            resp.Code    = err.Code               ;
        }
    }
}
