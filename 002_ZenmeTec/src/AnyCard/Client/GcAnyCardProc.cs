/*
 * Base for each card operation handler. A subclass implements Process, which calls InitResponse,
 * sends a request object through WrapSend, maps errors with SetResponseFromError and fills
 * receipts with MakeReceipts. GetToken copies the token and its expiry into both req and
 * pipeValues. WrapSend fetches a token when none is usable and retries once after an
 * authentication error.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using static ZenmeTec.EftProcessTools;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Any card process - base
    /// </summary>
    internal abstract class GcAnyCardProc
    {
        public abstract void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues );

        /// <summary>
        /// Resets the outcome fields to failure defaults, so a handler that returns early still
        /// reports Result 0.
        /// </summary>
        protected void InitResponse( IVelbeTecRequest req, IVelbeTecResponse resp )
        {
            resp.Acquirer = req.Acquirer;
            resp.TransactionType = req.TransactionType;
            resp.Result = 0;
            resp.Code = 0;
            resp.Message = "";
        }

        /// <summary>
        /// A null error leaves the response untouched. Otherwise it sets Result 0 and Code -1, and
        /// uses the message or an empty string when the message is null.
        /// </summary>
        protected void SetResponseFromError( IVelbeTecRequest req, IVelbeTecResponse resp, Error err )
        {
            if ( err == null )
                return;
            resp.Result = 0;
            resp.Message = err.Message ?? "";
            resp.Code = -1;
        }

        /// <summary>
        /// Requests a new token, stores token and expiry in pipeValues and then copies them to req.
        /// On failure neither object is changed.
        /// </summary>
        protected (GetTokenResponse, Error) GetToken( IVelbeTecRequest req, IVelbeTecRequest pipeValues )
        {
            var (resp, err) = new GcAnyCardGetToken(req).Send(req);
            if ( err != null )
                return (resp, err);

            pipeValues.INTERNAL_GC_Token = resp.Token;
            pipeValues.INTERNAL_GC_Token_Expiry = resp.TokenExpiry;
            req.INTERNAL_GC_Token = pipeValues.INTERNAL_GC_Token;
            req.INTERNAL_GC_Token_Expiry = pipeValues.INTERNAL_GC_Token_Expiry;
            return (resp, err);
        }


        /// <summary>
        /// T is the request object and R its reply type. A token is fetched first when req has none
        /// or its expiry lies more than an hour in the past. A token that expired 30 minutes ago is
        /// still used; one that expired two hours ago is replaced. After each fetch, UpdateToken
        /// passes the new token to the request object so the next Send uses it.
        /// </summary>
        protected (R, Error) WrapSend<T, R>( T t, IVelbeTecRequest req, IVelbeTecRequest pipeValues )
            where T : GcAnyCardBase<R>
            where R : ResponseBase
        {
            // Do we have a stored token value?
            if ( String.IsNullOrEmpty( req.INTERNAL_GC_Token ) || req.INTERNAL_GC_Token_Expiry < DateTime.Now.AddHours(-1) ) { // Only if we don't have a token or it has expired for over an hour.
                // Then we need to get a new one.
                var (tok, err) = GetToken(req, pipeValues);
                if ( err != null )
                    return (default, err);
                t.UpdateToken( req.INTERNAL_GC_Token );
            }

            // The first send uses whatever token the request object holds at this point.
            var (resp, sendErr) = t.Send(req);
            // If errow (authentification), then refrehs current then re-try the transaction.
            if ( sendErr != null && sendErr is AuthenticationError ) {
                // Only an AuthenticationError triggers one refresh and retry. The retry's result
                // is returned as is, even if it fails again.
                var (tok, err) = GetToken(req, pipeValues);
                if ( err != null )
                    return (default, err);
                t.UpdateToken( req.INTERNAL_GC_Token );
                return t.Send(req);
            }
            return (resp, sendErr);
        }

        /// <summary>
        /// English only for EN; every other language gets the French text.
        /// </summary>
        protected string Tl( IVelbeTecRequest req, string en, string fr )
        {
            if ( req.Language == LanvaliaLanguage.EN )
                return en;
            return fr;
        }

        /// <summary>
        /// The lambda adds receipt lines in order: label, date and time, invoice, masked card with
        /// extras, transaction id, then balance.
        /// </summary>
        protected Error MakeReceipts( IVelbeTecRequest req, IVelbeTecResponse resp, IReceiptableResponse data )
        {
            Func<bool, TaggedReceiptBuilder> makeReceipt = ( small )=>
            {
                var builder = new TaggedReceiptBuilder();
                builder.AddCenter( data.GetLabel(req), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                builder.AddEmptyLine();
                builder.AddLeftRight( Tl(req,"DATE/TIME: ","DATE/HEURE: "), $"{EftProcessTools.DateCourante()} {EftProcessTools.HeureCourante()}", EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                // The invoice line is skipped when NoCheck is 0.
                if ( req.NoCheck != 0 )
                    builder.AddLeftRight( Tl(req,"INVOICE #: ","NO FACTURE: "), $"{req.NoCheck}", EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                // A null card number, or one of four characters or fewer, prints no card line and
                // no extras. A longer number is shown as six asterisks plus its last four, e.g.
                // 1234567890123456 gives ******3456.
                if ( req.NoCard?.Length > 4 ) {
                    builder.AddLeftRight( Tl(req,"CARD: ","CARTE: "), new string('*',6) + req.NoCard.Substring( req.NoCard.Length-4, 4 ), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                    data.PutCardExtras( req, builder );
                }
                string tID = data.GetTransactionId();
                if ( !String.IsNullOrEmpty( tID ) )
                    builder.AddLeftRight( Tl(req,"TRANSACTION: ","TRANSACTION: "), tID, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                builder.AddEmptyLine();
                var amount = data.GetBalance();
                if ( amount != null ) {
                    // An empty symbol defaults to "$", which changes the amount object held by the
                    // response.
                    if ( String.IsNullOrEmpty( amount.Symbol ) )
                        amount.Symbol = "$";
                    builder.AddLeftRight( Tl(req,"BALANCE: ","SOLDE: "), amount.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.DBLHEIGHT, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
                    builder.AddEmptyLine();
                }
                
                return builder;
            };

            // Both print flags are set whenever receipts are built.
            resp.PrintHeader = 1;
            resp.PrintReceipt = 1;
            resp.TaggedCustomerReceipt = makeReceipt(false).ToJson();
            resp.CustomerReceipt = makeReceipt(true).ToJson();
            return null; // No error...
        }
    }
}
