/*
 * Performs a forced redemption. The processor sends through WrapSend, and each attempt builds a
 * new RedeemRequest with the sender's credentials, card and PIN, the formatted requested amount
 * and that attempt's iteration suffix. RedeemResponse splits the reply into positional fields and
 * treats result codes 0, 9 and 391 as success. On success the terminal response takes the server's
 * redeemed amount as total and amount and the reference as transaction number, and the receipts
 * show balance and redeemed amount.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexRedeemProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            var gc = new GcGivexRedeem(req);
            var (redeemRet, logonError) = this.WrapSend<GcGivexRedeem, RedeemRequest, RedeemResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (redeemRet == null)
            {
                SetResponseFromError(req, resp, new Error(tl.MSG_INTERNAL_ERROR));
                return;
            }
            
            // Treat as declined
            if (!redeemRet.IsSuccess)
            {
                SetResponseFromDecline(req, resp, redeemRet);
                return;
            }

            resp.Result = 1;
            // The amount reported is what the server says it redeemed, not the amount requested.
            resp.Total = redeemRet.AmountRedeemed;
            resp.Amount = redeemRet.AmountRedeemed;
            resp.NoTransaction = redeemRet.Reference;
           
            MakeReceipts(req, resp, redeemRet);
        }

    }

    public class RedeemResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        public string Result { get; set; }
        public string Reference { get; set; }
        public string ErrorMessage { get; set; }
        public int AmountRedeemed { get; set; }
        public int Balance { get; set; }
        public string ExpirationDate { get; set; }
        public string ReceiptMessage { get; set; }

        public override Error Deserialise(ITranslations tl, byte[] data)
        {
            string[] parts = Split(data);
            // A reply with fewer than three fields is rejected before any property is set, so the
            // Length guards for fields 0 to 2 below always pass.
            if (parts == null || parts.Length < 3) return new Error(tl.MSG_INVALID_RESPONSE);
            // Always populated
            if (parts.Length > 0) TransactionCode = parts[0];
            if (parts.Length > 1) Result = parts[1];

            // Example: a five-field reply with result "9" puts field 2 in ErrorMessage, field 3 in
            // AmountRedeemed and field 4 in Balance, while Reference, ExpirationDate and
            // ReceiptMessage stay null.
            if (Result == "0")
            {
                // Approved branch
                if (parts.Length > 2) Reference = parts[2];
            }
            else
            {
                // Failure branch
                if (parts.Length > 2) ErrorMessage = parts[2];
            }

            // FPS/Successful codes include amounts/balances
            if (Result == "0" || Result == "9" || Result == "391")
            {
                // Optional for FPS
                if (parts.Length > 3)
                {
                    // An unreadable redeemed amount rejects the whole reply, while an unreadable
                    // balance falls back to 0.
                    var amount = Help.ReadAmount(parts[3]);
                    if (!amount.HasValue)
                    {
                        return new Error(tl.MSG_INVALID_RESPONSE);
                    }
                    AmountRedeemed = amount.Value;
                }
                // Balance optional for FPS
                if (parts.Length > 4) Balance = Help.ReadAmount(parts[4]) ?? 0;
            }
            
            // Expiry and receipt message are read only for code "0", so codes 9 and 391 never
            // print a disclaimer or expiry.
            if (Result == "0")
            {
                // Optional
                if (parts.Length > 5) ExpirationDate = parts[5];
                // Optional
                if (parts.Length > 6) ReceiptMessage = parts[6];
            }
            
            return null;
        }

        /// <summary>
        /// Codes 9 and 391 count as success for processing and receipts, but their field 2 went to
        /// ErrorMessage. As a result Reference stays null, and that text prints as the result line
        /// above the approval.
        /// </summary>
        public override bool IsSuccess => Result == "0" || Result == "9" || Result == "391";

        public string GetLabel(ITranslations tl, IVelbeTecRequest req)
        {
            return tl.TXT_FORCEDREDEMPTION;
        }

        public string GetTransactionId(ITranslations tl, IVelbeTecRequest req)
        {
            return Reference;
        }

        public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder builder)
        {
            if (!string.IsNullOrEmpty(ExpirationDate))
            {
                builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate);
            }
            // Balance and redeemed amount are always printed with a "$" prefix, showing 0 when
            // absent.
            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(Balance));
            builder.AddLeftRight(tl.LBL_AMOUNT_REDEEMED, "$" + Help.FormatAmount(AmountRedeemed));
        }

        public (bool?, string, string) GetResult()
        {
            return (IsSuccess, ErrorMessage, ReceiptMessage);
        }
    }

    public class RedeemRequest : RequestBase
    {
        /// <summary>
        /// Iteration suffix handed to the shared serialiser; it is empty on the first attempt.
        /// </summary>
        private string Iter { get; }

        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }
        public string Amount { get; set; }

        internal RedeemRequest(IRequester req, string iter, string amount)
        {
            Iter = iter;
            Language = req.Language;
            TransactionCode = req.TransactionCode;
            UserId = req.UserId;
            Password = req.Password;
            Card = req.Card;
            PIN = req.PIN;
            Amount = amount;
        }

        public override (byte[], string) Serialise()
        {
            return Serialise(TransactionType.FORCED_REDEMPTION, Iter, [
                Language, TransactionCode, UserId, Password, Card, Amount, PIN
            ]);
        }
    }

    internal class GcGivexRedeem : GcGivexBase<RedeemRequest, RedeemResponse>
    {
        public GcGivexRedeem(IVelbeTecRequest req) :
            base(req)
        {
        }

        /// <summary>
        /// Allows SendWithReversal to resend with ";2", ";3" suffixes and, in fallback mode, a
        /// final ";C" attempt.
        /// </summary>
        public override bool CanReverse => true;

        public override (RedeemResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            var amount = Help.FormatAmount(req.Amount);
            // The sender itself serves as the IRequester, so language, credentials, card and PIN
            // come from it, while amount and suffix are set for each attempt.
            var redeemReq = new RedeemRequest(this, iter, amount);
            return Send(req, redeemReq, fallback);
        }
    }
}
