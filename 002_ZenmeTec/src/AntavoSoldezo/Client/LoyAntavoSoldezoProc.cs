/*
 * Base for operations that fill a POS response from a loyalty call. Subclasses call InitResponse
 * first, then SetResponseFromError on an Error; otherwise they set Result to 1 and may call
 * BuildReceipts, which prints the masked card and lines supplied by the reply body.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ZenmeTec.AntavoSoldezo.Translations;

namespace ZenmeTec.AntavoSoldezo.Client
{
    abstract class LoyAntavoSoldezoProc
    {
        public abstract void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues);

        protected void InitResponse(IVelbeTecRequest req, IVelbeTecResponse resp)
        {
            resp.Acquirer = req.Acquirer;
            resp.TransactionType = req.TransactionType;
            // 0 is the failure default; subclasses set Result to 1 only after a successful call.
            resp.Result = 0;
            resp.Code = 0;
            resp.Message = ""; // Clear this out so if there's any content in it already it gets cleared.
        }

        protected void SetResponseFromError(IVelbeTecRequest req, IVelbeTecResponse resp, Error err)
        {
            if (err == null)
            {
                return;
            }

            resp.Result = 0;
            // Only Result and Message change; Code stays as InitResponse left it.
            resp.Message = err.Message ?? "";
        }

        /// <summary>
        /// Cards of the dashed shape keep the first group, two characters of the second and the
        /// last group: "AB-CDEF-GHIJ-KLMN-OPQR" becomes "AB-CD**-****-****-OPQR". Other cards
        /// longer than 6 keep two leading and four trailing characters with x's between, capped at
        /// 16 x's, so "1234567890" becomes "12xxxx7890". Shorter cards are all x's.
        /// </summary>
        private string Mask(string card)
        {
            if (CardNumValidator.IsMatch(card))
            {
                var dashed = card.Split('-');
                if (dashed.Length == 5)
                {
                    if (dashed.Skip(1).All(x => x.Length == 4))
                    {
                        return dashed[0] + "-" + dashed[1].Substring(0, 2) + "**-****-****-" + dashed[4];
                    }
                }
            }
            if (card.Length > 6)
            {
                return $"{card.Substring(0, 2)}{new string('x', Math.Min(22,card.Length) - 6)}{card.Substring(card.Length - 4, 4)}";
            }
            return new string('x', card.Length);
        }

        protected void BuildReceipts(IVelbeTecRequest req, IVelbeTecResponse resp, IReceiptableResponse data)
        {
            var tl = Translation.For((LanvaliaEftCardLanguage) req.Language);
            // Builds one receipt; the short variant leaves out the large title and the blank line
            // under it.
            Func<bool, EftProcessTools.TaggedReceiptBuilder> teRec = (small) =>
            {
                var textrec = new EftProcessTools.TaggedReceiptBuilder();
                if (!small) 
                {
                    textrec.AddCenter(data.GetTitle(tl), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.LARGE, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                    textrec.AddEmptyLine();
                }

                textrec.AddLeftRight(tl.LBL_DATE_TIME, EftProcessTools.DateCourante() + " " + EftProcessTools.HeureCourante(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                // The card is sanitised the same way as for the API call before it is masked.
                textrec.AddLeftRight(tl.LBL_CARD_ID, Mask(LoyAntavoSoldezoBase<LoyAntavoSoldezoBalance.ResponseBody>.SanitiseCardNum(req.NoCard)), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                
                var txnId = data.GetTransactionId();
                if (!string.IsNullOrEmpty(txnId))
                {
                    textrec.AddLeftRight(tl.LBL_TRANSACTION, txnId, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                }
                data.PutCardExtras(tl, textrec);
                textrec.AddEmptyLine();

                data.PutExtras(tl, textrec);

                return textrec;
            };

            // Specify the page header for all receipts.
            resp.PrintHeader = 1;
            // Request this receipt to be printed back to the POS.
            resp.PrintReceipt = 1;

            // Provide the regular receipt.
            resp.TaggedCustomerReceipt = teRec(false).ToJson();

            // Provide the short receipt.
            resp.TaggedCustomerShortReceipt = teRec(true).ToJson();
        }

        /// <summary>
        /// Unanchored, so it can match inside a longer string; the split and group-length checks in
        /// Mask enforce the exact five-group shape.
        /// </summary>
        private static readonly Regex CardNumValidator = new Regex(@"\w{2}(-\w{4}){4}");
    }
}
