/*
 * Rejects an operation without a server call: result 0, the request's transaction type is echoed,
 * and the message is French for French and English otherwise. InitResponse is not called, so
 * acquirer and code keep their earlier values.
 */
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexUnsupportedOperation : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            resp.Result = 0;
            resp.TransactionType = req.TransactionType;
            
            if ((LanvaliaEftCardLanguage)req.Language != LanvaliaEftCardLanguage.LANVALIA_EFT_CUSTOMER_LANGUAGE_FRENCH)
            {
                resp.Message = "OPERATION NOT SUPPORTED";
            }
            else
            {
                resp.Message = "OPERATION NON SUPPORTÉE";
            }
        }
    }
}
