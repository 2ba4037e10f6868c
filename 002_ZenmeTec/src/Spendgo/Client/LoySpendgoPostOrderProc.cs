/*
 * Records an order with the loyalty service. When the request has a card number, it looks up the
 * member and posts the order under the member's id, or under "guest" if the lookup returns no id.
 * For transaction type 82 with an accumulation receipt requested, it then also fetches the
 * balance, builds receipts and fills in the points. Without a card number, the order is posted
 * straight away as a guest. Any error stops processing with Result 0. On success, the transaction
 * id and any message from the posted reply are copied into the response.
 */
using Newtonsoft.Json;
using System;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoPostOrderProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            LoySpendgoPostOrder.PostedResponseBody posted = null ;

            // Only NoCard decides the branch, although the lookup inside may identify the member
            // by search string instead.
            if( !string.IsNullOrEmpty( req.NoCard ) )
            {
                var findMemberSpendgo     = new LoySpendgoFindMember( req )                                   ;
                var resultMemberSpendgo   = findMemberSpendgo.Send( req )                          ;
                var member                = resultMemberSpendgo.Item1                              ;
                var err                   = resultMemberSpendgo.Item2                              ;
                if( err != null )
                {
                    SetResponseFromError( req, resp, err );
                    return;
                }

                // A lookup that succeeds but yields no id still records the order, under the
                // "guest" account.
                var orderSpendgo       = new LoySpendgoPostOrder( string.IsNullOrEmpty( member?.Id ) ? "guest" : member.Id, req ) ;
                var resultOrderSpendgo = orderSpendgo.Send( req )                              ;
                    posted                 = resultOrderSpendgo.Item1                          ;
                    err                    = resultOrderSpendgo.Item2                          ;
                if( err != null )
                {
                    SetResponseFromError( req, resp, err );
                    return;
                }

                // points accumulation with a requested receipt: add the balance to the receipt
                if( !string.IsNullOrEmpty( req.NoCard ) && 
                    !string.IsNullOrEmpty( member?.Id ) &&
                    req.TransactionType == 82 &&
                    req.LOY_PrintAccumulationReceipt == 1 )
                {
                    var balance       = new LoySpendgoBalance( member.Id, req )                 ;
                    var resultBalance = balance.Send( req )                                     ;
                    var balanceSpendgo  = resultBalance.Item1                                   ;
                        err             = resultBalance.Item2                                   ;
                    if( err != null )
                    {
                        SetResponseFromError( req, resp, err );
                        return;
                    }

                    // Receipts are built before the points fields are set; the balance and member
                    // come from the calls above.
                    ReceiptBuilder.BuildReceipts(req, resp, LoySpendgoBase<LoySpendgoFindMember>.SanitiseCardNum( req.NoCard ), balanceSpendgo, member);

                    // The decimal balance is truncated, e.g. 40.9 points becomes 40.
                    resp.LoyPtsAvailable = (int)balanceSpendgo.Quantity    ;
                    resp.LoyPtsTotal     = (int)balanceSpendgo.Quantity    ;
                    resp.LoyPtsLabel     = balanceSpendgo.Units            ;

                    resp.PrintHeader     = 1                               ;
                    resp.PrintReceipt    = 1                               ;
                }
            }
            else
            {
                // no card provided: post the order as a guest
                var orderSpendgo       = new LoySpendgoPostOrder( "guest", req )                ;
                var resultOrderSpendgo = orderSpendgo.Send( req )                               ;
                    posted                 = resultOrderSpendgo.Item1                           ;
                // The guest path declares its own err, since the one above belongs to the card
                // branch's scope.
                var err                    = resultOrderSpendgo.Item2                           ;
                if( err != null )
                {
                    SetResponseFromError( req, resp, err );
                    return;
                }
            }

            // Reached only when the order post returned no error in either branch.
            resp.Result = 1;

            // A missing transaction gives an empty transaction number rather than null.
            resp.NoTransaction = posted.Transaction?.Id ?? "";

            // An empty or missing message gives an empty array; otherwise a one-element array with
            // that message.
            resp.CustomMessage = string.IsNullOrEmpty( posted.Transaction?.Message ) ? Array.Empty<string>() : new[] { posted.Transaction?.Message };
        }
    }
}
