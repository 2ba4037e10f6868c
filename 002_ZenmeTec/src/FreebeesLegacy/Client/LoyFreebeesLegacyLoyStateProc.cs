/*
 * Checks that the loyalty service answers by sending a balance query with the card number cleared.
 * It reports success or failure without printing receipts. A reply with no result element is
 * invalid. Approval succeeds, and so does a first error code of E2002; anything else becomes an
 * error taken from the reply's message.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal class LoyFreebeesLegacyLoyStateProc : LoyFreebeesLegacyProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // force no card
            req.NoCard = "";

            // init 
            InitResponse(req, resp);

            // send
            var (bodyInstance, err) = new LoyFreebeesLegacyLoyBalance(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            // This test comes first, so the Errors lookup below never reads a missing result.
            if (bodyInstance?.Result == null)
            {
                SetResponseFromError(req, resp, new Error(tl.MSG_INVALIDRESPONSE));
                return;
            }
            if (bodyInstance.IsApproved)
            {
                resp.Result = 1;
                resp.Message = req.Language == 1 ? "SUCCESS" : "SUCCÈS";
                return;
			}
			// A dumb hidden error
			if (bodyInstance.Result.Errors?.Length > 0 && bodyInstance.Result.Errors[0].Code == "E2002")
			{
				// Only the first error is compared, so E2002 at any later position still leads to
				// the error branch.
				resp.Result = 1;
				resp.Message = req.Language == 1 ? "SUCCESS" : "SUCCÈS";
				return;
			}

			// otherwise set error
			SetResponseFromError(req, resp, new Error(bodyInstance.GetMessage(tl)));
        }

    }
}
