/*
 * Holds the simpler operations. Unsupported and config replies make no network call; state probes
 * the service with an empty card; balance, reserve and release each make one loyalty call and copy
 * its result into the response. Dollar values become cents through Convert.ToInt32, which rounds
 * to nearest with ties to even.
 */
using Newtonsoft.Json;

namespace ZenmeTec.AntavoSoldezo.Client
{
    class LoyAntavoSoldezoUnsupportedOperation : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            // Skips InitResponse, so only Result, TransactionType and Message are set.
            resp.Result = 0;
            resp.TransactionType = req.TransactionType;
            // Language 0 selects the French text and any other value English.
            resp.Message = req.Language == 0 ? "OPERATION NON SUPPORTÉE" : "OPERATION NOT SUPPORTED";
        }
    }

    class LoyAntavoSoldezoConfigProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            resp.Result = 1;
            // Here only Language 1 selects English; any other value gives French.
            resp.Message = (req.Language == 1) ? "SUCCESS" : "SUCCÈS";
        }
    }

    class LoyAntavoSoldezoStateProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            // This changes the caller's request object, so later use of req also sees an empty
            // card.
            req.NoCard = "";

            // The request connects to the /pos-scan endpoint, but if there's an error then that means
            // this doesn't have a valid connection, otherwise card search validity isn't tested.
            var (_, err) = new LoyAntavoSoldezoBalance(req).Send(req);
            if (err != null)
            {
                // Any of the three custom statuses means the service responded, so the state check
                // still succeeds; every other error, including one with no status, fails it.
                switch (err.StatusCode)
                {
                    case LoyAntavoSoldezoBalance.HTTP_CARD_NOT_FOUND:
                    case LoyAntavoSoldezoBalance.HTTP_INACTIVE_CARD:
                    case LoyAntavoSoldezoBalance.HTTP_ANTAVO_ERROR:
                        break;
                    default:
                        SetResponseFromError(req, resp, err);
                        return;
                }
            }

            resp.Result = 1;
        }
    }

    class LoyAntavoSoldezoBalanceProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (body, err) = new LoyAntavoSoldezoBalance(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            resp.Result = 1;
            // Points are truncated to int, e.g. 150.7 becomes 150.
            resp.LoyPtsAvailable = (int)body.SpendablePoints;
            resp.Total = (int)body.SpendablePoints;
            resp.LoyPtsTotal = (int)body.SpendablePoints;
            // Dollars become cents: 12.345 gives 1234.5, which rounds to even, 1234.
            resp.LoyPtsAvailableDollars = System.Convert.ToInt32(body.ValuePoints.Amount * 100);
            resp.LoyPtsTotalDollars = System.Convert.ToInt32(body.ValuePoints.Amount * 100);
            resp.LoyRedeemable = 1;

            BuildReceipts(req, resp, body);
        }
    }

    class LoyAntavoSoldezoReserveProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (body, err) = new LoyAntavoSoldezoReservePoints(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            resp.Result = 1;
            // Reserved value in cents, converted the same way as the balance; Total mirrors it.
            resp.Amount = System.Convert.ToInt32(body.ValueReservedPoints.Amount * 100);
            resp.NoTransaction = body.TransactionId;
            resp.Total = resp.Amount;
        }
    }

    class LoyAntavoSoldezoReleaseProc : LoyAntavoSoldezoProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);
            var (body, err) = new LoyAntavoSoldezoReleasePoints(req).Send(req);
            if (err != null)
            {
                SetResponseFromError(req, resp, err);
                return;
            }

            // Release reports only success or failure; the reply body is not used.
            resp.Result = 1;
        }
    }
}
