/*
 * Reports success for a config request without any server call; language 1 gets the English
 * message, and any other language gets the French one.
 */
namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyConfigProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            resp.Result = 1;
            resp.Message = req.Language == 1 ? "SUCCESS" : "SUCCÈS";
        }
    }
}
