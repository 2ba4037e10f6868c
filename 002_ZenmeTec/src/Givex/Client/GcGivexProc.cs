/*
 * Shared base for the gift card operation handlers, each of which fills a terminal response from
 * one request in Process. The sending handlers call InitResponse first to set a failing default,
 * then send through WrapSend. After that they either set the failure fields with the error or
 * decline helper, or set their success fields and call MakeReceipts. WrapSend and SendWithReversal
 * handle resends with iteration suffixes and an optional fallback pass, so handlers only see the
 * final response and error.
 */
using System;
using static ZenmeTec.EftProcessTools;
using ZenmeTec.Givex.Translations;

namespace ZenmeTec.Givex.Client
{
    internal abstract class GcGivexProc
    {
        public abstract void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues);

        /// <summary>
        /// Resets the response to a failing state, so any early return from Process reports result
        /// 0 unless a later step sets 1.
        /// </summary>
        protected void InitResponse(IVelbeTecRequest req, IVelbeTecResponse resp)
        {
            resp.Acquirer = req.Acquirer;
            resp.TransactionType = req.TransactionType;
            resp.Result = 0;
            resp.Code = 0;
            resp.Message = "";
        }

        /// <summary>
        /// A null error leaves the response untouched; otherwise result is 0, code is -1 and the
        /// message is the error text, or empty when it has none.
        /// </summary>
        protected void SetResponseFromError(IVelbeTecRequest req, IVelbeTecResponse resp, Error err)
        {
            if (err == null)
            {
                return;
            }
            
            resp.Result = 0;
            resp.Message = err.Message ?? "";
            resp.Code = -1;
        }

        /// <summary>
        /// Declines use the same failure shape as errors, but the message is the second element of
        /// the response's GetResult tuple, the server's error text.
        /// </summary>
        protected void SetResponseFromDecline(IVelbeTecRequest req, IVelbeTecResponse resp, IReceiptableResponse data)
        {
            if (data == null)
            {
                return;
            }

            // Would like to change these but I'm trying not to change the existing payment gateway
            var (_, err, _) = data.GetResult();
            
            resp.Result = 0;
            resp.Message = err;
            resp.Code = -1;
        }

        /// <summary>
        /// Masks a card number for printing. Example: "1234567890123456" keeps the first six digits
        /// and hides positions 6 to 10 and the last digit, giving "123456XXXXX2345X".
        /// "123456789012" gives "XXXXX678901X", and anything under 10 characters becomes all X.
        /// </summary>
        public string Mask(string card)
        {
            if (card.Length >= 16)
            {
                return card.Substring(0, 6) + "XXXXX" + card.Substring(11, card.Length - 12) + "X";
            }

            if (card.Length >= 10 && card.Length <= 15)
            {
                return "XXXXX" + card.Substring(5, card.Length - 6) + "X";
            }

            return new string('X', card.Length);
        }

        /// <summary>
        /// Builds the same receipt twice. The full version adds the check number when it is
        /// non-zero and a blank line before the body, and it goes to TaggedCustomerReceipt; the
        /// compact one goes to CustomerReceipt. Label, transaction id, card, result text and
        /// disclaimer are skipped when empty. The method always returns null.
        /// </summary>
        protected Error MakeReceipts(IVelbeTecRequest req, IVelbeTecResponse resp, IReceiptableResponse data)
        {
            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            
            // I wish that the PARETO server would do this
            var proc = (bool small) =>
            {
                var builder = new TaggedReceiptBuilder();
                
                builder.AddLeftRight(tl.LBL_DATETIME, 
                    EftProcessTools.DateCourante() + " " + EftProcessTools.HeureCourante());
                builder.AddLeftRight(tl.LBL_USER, req.GC_UserId);

                if (!small && req.NoCheck != 0)
                {
                    builder.AddLeftRight(tl.LBL_CHECK, req.NoCheck.ToString());
                }
                builder.AddEmptyLine();

                // Maybe translated Givex-specific label
                var label = data.GetLabel(tl, req);
                if (!string.IsNullOrEmpty(label))
                {
                    builder.AddCenter(label);
                    builder.AddEmptyLine();
                }

                var transactionId = data.GetTransactionId(tl, req);
                if (!string.IsNullOrEmpty(transactionId))
                {
                    builder.AddLeftRight(tl.LBL_TRANSACTION, transactionId);
                }

                var cardNumber = Help.SanitiseCardNum(req.NoCard);
                if (!string.IsNullOrEmpty(cardNumber))
                {
                    builder.AddLeftRight(tl.LBL_CARD, Mask(cardNumber));
                }

                if (!small)
                {
                    builder.AddEmptyLine();
                }

                // Givex-specific receipt
                data.PutBody(tl, req, builder);

                // Result text
                var (result, msg, receiptMsg) = data.GetResult();
                if (!string.IsNullOrEmpty(msg))
                {
                    builder.AddCenter(msg);
                }
                
                // Approved/Declined status
                if (result == true)
                {
                    // A null result prints neither status line, because the nullable bool is
                    // compared with true and false separately.
                    builder.AddCenter(tl.TXT_APPROVED);
                }
                else if (result == false)
                {
                    builder.AddCenter(tl.TXT_DECLINED, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.INVERTED);
                }
                
                // Disclaimer
                if (!string.IsNullOrEmpty(receiptMsg))
                {
                    // Trim also removes a trailing carriage return, so disclaimers with "\r\n"
                    // line endings print cleanly.
                    foreach (var line in receiptMsg.Split(['\n']))
                    {
                        builder.AddCenter(line.Trim());
                    }
                }
                
                return builder;
            };

            resp.PrintHeader = 1;
            resp.PrintReceipt = 1;

            resp.TaggedCustomerReceipt = proc(false).ToJson();
            resp.CustomerReceipt = proc(true).ToJson();

            return null;
        }

        /// <summary>
        /// The first attempt uses an empty suffix, and later attempts of a reversible sender use
        /// ";2", ";3" and so on. A success returns at once. An error also returns at once unless
        /// both the error and the sender allow reversal. When every one of the Help.MaxIter
        /// attempts fails reversibly, fallback mode sends once more with ";C" and returns that
        /// result; otherwise the last error is returned.
        /// </summary>
        private (Resp, Error) SendWithReversal<T, Req, Resp>(T t, IVelbeTecRequest req, IVelbeTecRequest pipeValues, bool fallback)
            where T : GcGivexBase<Req, Resp>
            where Req : RequestBase
            where Resp : ResponseBase, new()
        {
            Resp resp = default;
            Error err = null;
            
            for (var i = 0; i < Help.MaxIter; i++)
            {
                var iter = "";
                if (t.CanReverse && i > 0)
                {
                    iter = $";{i + 1}";
                }
                (resp, err) = t.Send(req, iter, fallback);
                
                if (err == null)
                {
                    return (resp, err);
                }
                
                // Transaction failed
                if (err.CanReverse == false || t.CanReverse == false)
                {
                    return (resp, err);
                }
                // true == possible to reverse
            }

            if (fallback)
            {
                return t.Send(req, ";C", fallback);
            }

            return (resp, err);
        }

        /// <summary>
        /// A normal pass runs first. Only when it ends in an error and the sender has a fallback
        /// does a second full pass run in fallback mode, and its response and error replace the
        /// first ones.
        /// </summary>
        protected (Resp, Error) WrapSend<T, Req, Resp>(T t, IVelbeTecRequest req, IVelbeTecRequest pipeValues)
            where T : GcGivexBase<Req, Resp>
            where Req : RequestBase
            where Resp : ResponseBase, new()
        {
            var (resp, err) = this.SendWithReversal<T, Req, Resp>(t, req, pipeValues, false);

            if (err == null)
            {
                return (resp, err);
            }
            
            if (!t.HasFallback)
            {
                return (resp, err);
            }
            
            return this.SendWithReversal<T, Req, Resp>(t, req, pipeValues, true);
        }
    }
}
