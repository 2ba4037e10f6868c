using System;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    internal class GcAnyCardRedeemProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );
            // We must get the balance first... otherwise we'll get errors...
            var xact = new GcAnyCardBalance(req);
            // The balance is read first so the redeem never asks for more than the card holds.
            var (bal, err) = WrapSend<GcAnyCardBalance, BalanceResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }
            // Balance in cents, so 20.00 becomes 2000; a request of 2500 is cut to 2000.
            int amount = Convert.ToInt32( bal.Balance.Amount*100m );
            // The balance is less so adjust the request... not sure I like this...
            if ( req.Amount > amount )
                req.Amount = amount;
            // A zero balance or non-positive request stops here with an error and no redeem call.
            if ( req.Amount <= 0 )
            {
                SetResponseFromError( req, resp, new Error( Tl( req, "NO AMOUNT AVAILABLE", "AUCUN MONTANT DISPONIBLE" ) ) );
                return;
            }
            // Hardly changes, the request only should be adjusted to match the allowed amount.
            var xact2 = new GcAnyCardRedeem(req);
            var (data, err2) = WrapSend<GcAnyCardRedeem, RedeemResponse>( xact2, req, pipeValues );
            if ( err2 != null )
            {
                SetResponseFromError( req, resp, err2 );
                return;
            }

            resp.Result = 1;
            // Reports the possibly reduced amount, in cents.
            resp.Total = (int)req.Amount; // Return the amount that was redeemed.
            resp.Amount = resp.Total;
            resp.NoTransaction = $"{data.TransactionId}"; // Probably not necessary ... I don't think this is used for redeem ... so ... just in case...
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
