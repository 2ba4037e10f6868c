/*
 * Cancels an earlier transaction. Each send builds a VoidRequest with the sender's credentials,
 * card and PIN, the formatted requested amount and the transaction number taken from the request.
 * The reply is parsed by position, and only result "0" counts as success. On success the terminal
 * response records result 1 and the server reference without touching total or amount, and
 * receipts print expiry and balance.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexVoidProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            var gc = new GcGivexVoid(req);
            var (voidRet, logonError) = this.WrapSend<GcGivexVoid, VoidRequest, VoidResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (voidRet == null)
            {
                SetResponseFromError(req, resp, new Error(tl.MSG_INTERNAL_ERROR));
                return;
            }
            
            // Treat as declined
            if (!voidRet.IsSuccess)
            {
                SetResponseFromDecline(req, resp, voidRet);
                return;
            }

            resp.Result = 1;
            // Only the reference is copied, and total and amount keep whatever they held before.
            resp.NoTransaction = voidRet.Reference;
           
            MakeReceipts(req, resp, voidRet);
        }

    }

    public class VoidResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        public string Result { get; set; }
        public string Reference { get; set; }
        public string ErrorMessage { get; set; }
        public int Balance { get; set; }
        public string ExpirationDate { get; set; }
        public string ReceiptMessage { get; set; }

        public override Error Deserialise(ITranslations tl, byte[] data)
        {
            string[] parts = Split(data);
            if (parts == null || parts.Length < 3) return new Error(tl.MSG_INVALID_RESPONSE);
            // Always populated
            if (parts.Length > 0) TransactionCode = parts[0];
            if (parts.Length > 1) Result = parts[1];

            // Approved layout: field 2 is the reference, field 3 the balance (0 when unreadable),
            // field 4 the expiry and field 5 an optional receipt message. On failure field 2 is
            // the error text.
            if (Result == "0")
            {
                // Approved branch
                if (parts.Length > 2) Reference = parts[2];
                if (parts.Length > 3) Balance = Help.ReadAmount(parts[3]) ?? 0;
                if (parts.Length > 4) ExpirationDate = parts[4];
                
                // Optional
                if (parts.Length > 5) ReceiptMessage = parts[5];
            }
            else
            {
                // Failure branch
                if (parts.Length > 2) ErrorMessage = parts[2];
            }
            return null;
        }

        public override bool IsSuccess => Result == "0";

        public string GetLabel(ITranslations tl, IVelbeTecRequest req)
        {
            return tl.TXT_CANCEL;
        }

        public string GetTransactionId(ITranslations tl, IVelbeTecRequest req)
        {
            return Reference;
        }

        public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder builder)
        {

            // Expiry and balance lines are added every time, using whatever text and value were
            // parsed.
            builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate);
            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(Balance));
        }

        public (bool?, string, string) GetResult()
        {
            return (Result == "0", ErrorMessage, ReceiptMessage);
        }
    }

    public class VoidRequest : RequestBase
    {
        private string Iter { get; }

        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }
        
        public string Amount { get; set; }
        public string Transaction { get; set; }

        internal VoidRequest(IRequester req, string iter, string amount, string transaction)
        {
            Iter = iter;
            Language = req.Language;
            TransactionCode = req.TransactionCode;
            UserId = req.UserId;
            Password = req.Password;
            Card = req.Card;
            PIN = req.PIN;
            Amount = amount;
            Transaction = transaction;
        }

        public override (byte[], string) Serialise()
        {
            return Serialise(TransactionType.CANCEL, Iter, [
                Language, TransactionCode, UserId, Password, Card, Amount, Transaction, PIN
            ]);
        }
    }

    internal class GcGivexVoid : GcGivexBase<VoidRequest, VoidResponse>
    {
        public GcGivexVoid(IVelbeTecRequest req) :
            base(req)
        {
        }

        /// <summary>
        /// Without reversal, SendWithReversal returns after the first attempt of each pass, whether
        /// it succeeds or fails. Given at least one iteration, no numbered suffix or ";C" send is
        /// ever used, though WrapSend may still repeat the attempt in fallback mode.
        /// </summary>
        public override bool CanReverse => false;

        public override (VoidResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            var amount = Help.FormatAmount(req.Amount);
            // The request's NoTransaction identifies the earlier transaction being cancelled.
            var voidReq = new VoidRequest(this, iter, amount, req.NoTransaction);
            return Send(req, voidReq, fallback);
        }
    }
    
}
