/*
 * Registers a new card. Each attempt builds a RegisterRequest with the sender's language,
 * transaction code and credentials, the formatted requested amount and the iteration suffix, but
 * no card or PIN. RegisterResponse parses the positional reply, and only result "0" counts as
 * success. On success the terminal response gets the issued card number and reference but no
 * amount, and the receipt body shows the card as a barcode and as text, followed by PIN, expiry
 * and balance.
 */
using System;
using static ZenmeTec.EftProcessTools;
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal class GcGivexRegisterProc : GcGivexProc
    {
        public override void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues)
        {
            InitResponse(req, resp);

            var gc = new GcGivexRegister(req);
            var (registerRet, logonError) = this.WrapSend<GcGivexRegister, RegisterRequest, RegisterResponse>(gc, req, pipeValues);

            if (logonError != null)
            {
                SetResponseFromError(req, resp, logonError);
                return;
            }

            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            if (registerRet == null)
            {
                SetResponseFromError(req, resp, new Error(tl.MSG_INTERNAL_ERROR));
                return;
            }
            
            // Treat as declined
            if (!registerRet.IsSuccess)
            {
                SetResponseFromDecline(req, resp, registerRet);
                return;
            }

            resp.Result = 1;
            // The card number returned to the terminal is the one the server issued, not one from
            // the request.
            resp.NoCard = registerRet.Card;
            resp.NoTransaction = registerRet.Reference;
           
            MakeReceipts(req, resp, registerRet);
        }

    }
    
    public class RegisterResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        public string Result { get; set; }
        public string Reference { get; set; }
        public string ErrorMessage { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }
        public int Balance { get; set; }
        public string ExpirationDate { get; set; }
        public string ReceiptMessage { get; set; }
        
        public override Error Deserialise(ITranslations tl, byte[] data)
        {
            string[] parts = Split(data);
            // Replies with fewer than three fields are rejected, so TransactionCode and Result are
            // always set after this check.
            if (parts == null || parts.Length < 3) return new Error(tl.MSG_INVALID_RESPONSE);
            // Always populated
            if (parts.Length > 0) TransactionCode = parts[0];
            if (parts.Length > 1) Result = parts[1];

            if (Result == "0")
            {
                // Approved branch
                if (parts.Length > 3) Reference = parts[2]; // PIN is 8 characters in this message
                
                // Example: field 2 "R77:1234" becomes Reference "R77" and PIN "1234". With more
                // colons, as in "a:b:c", only the first two pieces are kept.
                if (!string.IsNullOrEmpty(Reference) && Reference.Contains(":"))
                {
                    var spl = Reference.Split(':');
                    if (spl != null && spl.Length > 1)
                    {
                        var realReference = spl[0];
                        var pin = spl[1];
                        Reference = realReference;
                        PIN = pin;
                    }
                }
                
                // Approved layout: field 3 is the card, field 4 the balance (0 when unreadable),
                // field 5 the expiry and field 6 an optional receipt message.
                if (parts.Length > 3) Card = parts[3];
                if (parts.Length > 4) Balance = Help.ReadAmount(parts[4]) ?? 0;
                if (parts.Length > 5) ExpirationDate = parts[5];
                
                // Optional
                if (parts.Length > 6) ReceiptMessage = parts[6];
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
            return tl.TXT_REGISTER;
        }

        public string GetTransactionId(ITranslations tl, IVelbeTecRequest req)
        {
            return Reference;
        }

        public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder builder)
        {
            builder.AddEmptyLine();
            // Card is printed as a barcode and as text. PIN and expiry lines appear only when the
            // reply supplied them.
            builder.AddBarcode(Card);
            builder.AddCenter(Card);
            builder.AddEmptyLine();
            
            if (!string.IsNullOrEmpty(PIN))
            {
                builder.AddLeftRight(tl.LBL_PIN, PIN);
            }
            if (!string.IsNullOrEmpty(ExpirationDate))
            {
                builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate);
            }
            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(Balance));
        }

        public (bool?, string, string) GetResult()
        {
            // The result is never null, so every register receipt shows either an approval or a
            // decline.
            return (Result == "0", ErrorMessage, ReceiptMessage);
        }
    }

    public class RegisterRequest : RequestBase
    {
        private string Iter { get; }

        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Amount { get; set; }

        /// <summary>
        /// No card or PIN is taken from the sender, because the request only asks for a new card
        /// for the given amount.
        /// </summary>
        internal RegisterRequest(IRequester req, string iter, string amount)
        {
            Iter = iter;
            Language = req.Language;
            TransactionCode = req.TransactionCode;
            UserId = req.UserId;
            Password = req.Password;
            Amount = amount;
        }

        public override (byte[], string) Serialise()
        {
            return Serialise(TransactionType.REGISTER, Iter, [
                Language, TransactionCode, UserId, Password, Amount
            ]);
        }
    }

    internal class GcGivexRegister : GcGivexBase<RegisterRequest, RegisterResponse>
    {
        public GcGivexRegister(IVelbeTecRequest req) :
            base(req)
        {
        }

        /// <summary>
        /// Allows SendWithReversal to resend with numbered suffixes and a ";C" fallback attempt.
        /// </summary>
        public override bool CanReverse => true;

        public override (RegisterResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            var amount = Help.FormatAmount(req.Amount);
            var registerReq = new RegisterRequest(this, iter, amount);
            return Send(req, registerReq, fallback);
        }
    }
}
