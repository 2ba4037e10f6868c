/*
 * Rejects an operation with Result 0 and a French or English message. It calls neither
 * InitResponse nor the server, so Code and Acquirer keep whatever they held.
 */
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Unsupported process
    /// </summary>
    internal class GcAnyCardUnsupportedOperation : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            resp.Result = 0;
            resp.TransactionType = req.TransactionType;
            if ( req.Language == LanvaliaLanguage.FR )
                resp.Message = "OPERATION NON SUPPORT\u00c9E";
            else
                resp.Message = "OPERATION NOT SUPPORTED";
        }
    }
}
