/*
 * Answers a balance inquiry in four steps: find the member, fetch the balance by member id, fetch
 * rewards, then fill the response. Rewards come from the store-wide query when the request has no
 * order details, and from the order-specific query otherwise. Each network step stops at its first
 * error via SetResponseFromError, leaving the Result of 0 that InitResponse set. The member lookup
 * must come first, because every later call needs its id. On success the response carries points,
 * the rewards serialized as a JSON discount list, and receipts built from the balance and member.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoBalanceProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            // Runs first so every early return below reports failure with the acquirer and
            // transaction type already copied.
            InitResponse( req, resp );

            var findMemberSpendgo     = new LoySpendgoFindMember( req )                         ;
            var resultMemberSpendgo   = findMemberSpendgo.Send( req )                           ;
            var member                = resultMemberSpendgo.Item1                                 ;
            var err                   = resultMemberSpendgo.Item2                                 ;

            if( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            // Uses the id found by the lookup, not the card number, as the account key in the
            // balance URL.
            var balance       = new LoySpendgoBalance( member.Id, req );
            var resultBalance = balance.Send( req );
            var balanceSpendgo  = resultBalance.Item1       ;
                err             = resultBalance.Item2       ;
            if( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            SpendgoExtensions.ProfileStatusFromSpendgoStatus( member.Status, member.LinkedToAccount );

            // Stays null only if neither branch assigns it, which the error returns prevent; the
            // null-conditional reads below still guard a null result.
            RewardResponse rewardsSpendgo = null;

            // Without order details, get all rewards available for this store
            if( null==req.LOY_OrderDetails )
            {
                var              rewardsResult  = 
                                 new LoySpendgoGetRewardsForStore(
                                     member.Id,
                                     req ).Send( req );
                                              rewardsSpendgo = rewardsResult.Item1;
                    err = rewardsResult.Item2;

                if( err != null )
                {
                    SetResponseFromError( req, resp, err );
                    return;
                }
            }
            else
            {
                // Get the rewards being applied to this order
                var              rewardsResult =
                                 new LoySpendgoGetRewardsForOrder(
                                     member.Id,
                                     req ).Send( req );
                                              rewardsSpendgo = rewardsResult.Item1;
                    err = rewardsResult.Item2;

                if( err != null )
                {
                    SetResponseFromError( req, resp, err );
                    return;
                }
            }

            // Now done getting transaction details, set response
            resp.Result         = 1                              ;
            // The decimal quantity is truncated to int; available and total are both set to the
            // same value.
            resp.LoyPtsAvailable= (int)balanceSpendgo.Quantity   ;
            resp.LoyPtsTotal    = (int)balanceSpendgo.Quantity   ;
            resp.LoyPtsLabel    = balanceSpendgo.Units           ;
            resp.LoyRedeemable  = 1                              ;

            resp.PrintHeader    = 1                              ;
            resp.PrintReceipt   = 1                              ;

            // Null-conditionals make a missing response or rewards array produce count 0 and an
            // empty Discounts array rather than an exception.
            resp.DiscountsList = JsonConvert.SerializeObject(
                new DiscountList
                {
                    DiscountCount = rewardsSpendgo?.Rewards?.Length ?? 0                                                        ,
                    Discounts     = rewardsSpendgo?.Rewards?.Select( x => x.ToResponse() )?.ToArray() ?? Array.Empty<DiscountList.DiscountT>()
                } );

            // The card number is sanitised before it reaches the receipt builder; the member and
            // balance objects come from the calls above.
            ReceiptBuilder.BuildReceipts(req, resp, LoySpendgoBase<LoySpendgoFindMember>.SanitiseCardNum( req.NoCard ), balanceSpendgo, member);
        }
    }
}
