/*
 * Rejects any operation without calling the server, setting Result to 0 and a message that is
 * French for language 0 and English for any other. It skips InitResponse, so Acquirer and Code
 * keep whatever they held.
 */
namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyUnsupportedOperation : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            resp.Result = 0;
            resp.TransactionType = req.TransactionType;
            resp.Message = req.Language == 0 ? "OPERATION NON SUPPORTÉE" : "OPERATION NOT SUPPORTED";
        }
    }
}
