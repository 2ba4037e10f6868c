/*
 * Fetches a card balance through WrapSend, reports it in cents in Total, Amount and Amount2, then
 * builds receipts that show the balance.
 */
using System;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Really simple one. Gets the balance of the remote GC implementation.
    /// </summary>
    internal class GcAnyCardBalanceProc : GcAnyCardProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var xact = new GcAnyCardBalance(req);
            var (data, err) = WrapSend<GcAnyCardBalance, BalanceResponse>( xact, req, pipeValues );
            if ( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            resp.Result = 1;
            // Dollars to cents, e.g. 12.345 * 100 = 1234.5, which Convert.ToInt32 rounds to the
            // even 1234.
            resp.Total = Convert.ToInt32( data.Balance.Amount*100m );
            resp.Amount = resp.Total;
            resp.Amount2 = resp.Total;
            // Put receipts data.
            MakeReceipts( req, resp, data );
        }
    }
}
