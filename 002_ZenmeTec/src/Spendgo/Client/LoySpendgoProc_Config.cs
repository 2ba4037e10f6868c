/*
 * Two fixed handlers that make no network calls. The unsupported-operation handler sets Result 0
 * and a localized message without calling InitResponse, so Acquirer and Code are left as the
 * caller had them. The config handler always reports success with a localized message.
 */
namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoUnsupportedOperation : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            resp.Result          = 0                   ;
            resp.TransactionType = req.TransactionType ;
            // French is chosen only for the French language value; all other values get English.
            if( req.Language == (int)LanvaliaEftCardLanguage.French )
            {
                resp.Message = "OPERATION NON SUPPORTÉE";
            }
            else
            {
                resp.Message = "OPERATION NOT SUPPORTED";
            }
        }
    }


    internal class LoySpendgoConfigProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            resp.Result  = 1                               ;
            // Here the test is for English, so any non-English language gets the French text, the
            // reverse of the check above.
            resp.Message = (req.Language == (int)LanvaliaEftCardLanguage.English) ? "SUCCESS" : "SUCCÈS" ;
        }
    }
}
