/*
 * Checks that the server accepts the configured credentials by sending a balance request for card
 * "0" with no check number. Only a send error fails this check, so a declined balance still
 * reports success.
 */
namespace ZenmeTec.Givex.Client
{
    internal class GcGivexStateProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // These assignments change the caller's request object itself.
            req.NoCard = "0";
            req.NoCheck = 0;
            
            InitResponse(req, resp);

            var gc = new GcGivexBalance(req);
            var (_, logonError) = this.WrapSend<GcGivexBalance, BalanceRequest, BalanceResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }

            // User is logged on
            resp.Result = 1;
            resp.Message = (LanvaliaEftCardLanguage)req.Language == LanvaliaEftCardLanguage.LANVALIA_EFT_CUSTOMER_LANGUAGE_ENGLISH ? "SUCCESS" : "SUCCÈS";
        }
    }
}
