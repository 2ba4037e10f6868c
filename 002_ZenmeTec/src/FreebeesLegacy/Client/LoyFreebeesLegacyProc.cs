/*
 * Serves as the base for every processor. Each subclass implements Process, and the protected
 * helpers give them a shared sequence: reset the response, copy errors into it, and render
 * receipts from a reply that can put itself on a receipt.
 */
using System;
using static ZenmeTec.EftProcessTools;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    internal abstract class LoyFreebeesLegacyProc
    {
        public abstract void Process(IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues);

        /// <summary>
        /// Sets the response to a failed, empty state first, so any path that returns early without
        /// success still reports Result 0.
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
        /// A null error leaves the response untouched, and Code is never changed here.
        /// </summary>
        protected void SetResponseFromError(IVelbeTecRequest req, IVelbeTecResponse resp, Error err)
        {
            if (err == null) return;
            resp.Result = 0;
            resp.Message = err.Message ?? "";
        }

        /// <summary>
        /// Keeps the last four characters and replaces the rest with stars, so "1234567890" becomes
        /// "******7890". A card of four or fewer characters, such as "123", becomes all stars.
        /// </summary>
        private string Mask(string card)
        {
            if (card.Length > 4)
                return new string('*', card.Length - 4) + card.Substring(card.Length - 4);
            return new string('*', card.Length);
        }

        /// <summary>
        /// Renders the receipt twice from the same data, once full and once short, and stores both
        /// as JSON.
        /// </summary>
        protected void BuildReceipts(IVelbeTecRequest req, IVelbeTecResponse resp, IReceiptableResponse data)
        {
            var tl = Translation.For((LanvaliaEftCardLanguage)req.Language);
            Func<bool, TaggedReceiptBuilder> render = small =>
            {
                var receipt = new TaggedReceiptBuilder();
                receipt.AddLeftRight(data.GetCardLabel(tl), Mask(req.NoCard));
                receipt.AddLeftRight("", DateCourante() + " " + HeureCourante());
                // The check line appears only when a check number is set.
                if (req.NoCheck != 0)
                {
                    receipt.AddLeftRight(tl.LBL_CHECK, req.NoCheck.ToString());
                }
                data.PutTitle(tl, req, receipt);
                // The short receipt drops only the blank line after the title.
                if (!small) receipt.AddEmptyLine();
                data.PutResult(tl, req, receipt);
                receipt.AddEmptyLine();
                data.PutBody(tl, req, receipt);
                return receipt;
            };
            // Both print flags are set whenever receipts are built, which happens only on success
            // paths.
            resp.PrintHeader = 1;
            resp.PrintReceipt = 1;
            resp.TaggedCustomerReceipt = render(false).ToJson();
            resp.TaggedCustomerShortReceipt = render(true).ToJson();
        }
    }
}
