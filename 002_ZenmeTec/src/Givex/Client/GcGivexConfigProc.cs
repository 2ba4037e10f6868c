/*
 * Answers a configuration request locally, with no server call, marking it successful with
 * "SUCCESS" for English and "SUCCÈS" for any other language.
 */
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexConfigProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            resp.Result = 1; 
            resp.Message = (LanvaliaEftCardLanguage)req.Language == LanvaliaEftCardLanguage.LANVALIA_EFT_CUSTOMER_LANGUAGE_ENGLISH ? "SUCCESS" : "SUCCÈS";
        }
    }
}
