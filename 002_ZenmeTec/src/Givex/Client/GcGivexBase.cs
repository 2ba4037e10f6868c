/*
 * Gift-card client that frames requests as ISO-8859-1 text, sends each over a TLS socket to a
 * primary or secondary host, and parses the reply into typed response objects. A concrete GcGivex*
 * class copies credentials, card and PIN from the caller's request into a matching Request object,
 * whose Serialise produces STX, FS-separated fields and ETX. It then calls the shared Send, which
 * picks translations, transmits, and hands the reply bytes to a new Response's Deserialise.
 * Transport failures come back as an Error flagged for fallback (no connection) or reversal
 * (connection made), and approval is read from the response's IsSuccess.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace ZenmeTec.Givex.Client
{
    public abstract class RequestBase
    {
        public abstract (byte[], string) Serialise();

        /// <summary>
        /// Writes the type code as three digits, appends iter with no separator, then puts FS
        /// before every value. For example, a type value of 7, iter "1" and values ("en","42") give
        /// body "0071"+FS+"en"+FS+"42", sent as STX+body+ETX. An empty value list yields just the
        /// header, with no FS. The unframed body is returned for logging.
        /// </summary>
        protected (byte[], string) Serialise(TransactionType tt, string iter, params string[] values)
        {
            string body = ((int)tt).ToString("000") + iter + ((values != null && values.Count() > 0) ? Help.FS_str : "") + string.Join(Help.FS_str, values);
            return (Help.Encoder.GetBytes(Help.STX_str + body + Help.ETX_str), body);
        }
    }

    /// <summary>
    /// Deserialise returns null when the reply parsed and an Error when it is malformed; whether
    /// the host approved is exposed separately through IsSuccess.
    /// </summary>
    public abstract class ResponseBase
    {
        public abstract Error Deserialise(ZenmeTec.Givex.Translations.ITranslations tl, byte[] data);

        /// <summary>
        /// Strips leading STX, then trailing NULs before the ETX, so an ETX followed by zero
        /// padding is still removed. It then splits on FS and drops the first field, so
        /// STX+"0071"+FS+"T9"+FS+"0"+ETX gives ["T9","0"]. An empty reply gives no fields at all.
        /// </summary>
        protected string[] Split(byte[] data)
        {
            return Help.Encoder.GetString(data).TrimStart(Convert.ToChar(0x02)).TrimEnd('\0').TrimEnd(Convert.ToChar(0x03)).Split(Convert.ToChar(0x1C)).Skip(1).ToArray();
        }

        public abstract bool IsSuccess { get; }
    }

    /// <summary>
    /// Carries a message plus two recovery flags; WithFallback and WithReverse set a flag and
    /// return the same instance so they chain onto the constructor. In the shown code, fallback is
    /// set only when the connection could not be opened, and reverse on any failure after it
    /// opened.
    /// </summary>
    public class Error
    {
        public Error(string msg)
        {
            this.Message = msg;
        }

        public Error(Exception ex)
        {
            this.Message = ex.Message;
        }

        public Error WithFallback()
        {
            this.CanFallback = true;
            return this;
        }

        public Error WithReverse()
        {
            this.CanReverse = true;
            return this;
        }

        public string Message { get; set; }
        public bool CanFallback { get; set; }

        public bool CanReverse { get; set; }
    }

    /// <summary>
    /// Shared transport for one transaction kind: Req is the request model and Resp the reply
    /// model, which needs a parameterless constructor so Send can create it before parsing.
    /// </summary>
    internal abstract class GcGivexBase<Req, Resp> : EftProcessTools, IRequester
        where Req : RequestBase
        where Resp : ResponseBase, new()
    {
        /// <summary>
        /// Captures settings once. SanitiseCardNum removes a single leading 'm' or 'M' from the
        /// card number, and language 0 maps to "fr" while any other value maps to "en".
        /// </summary>
        public GcGivexBase(IVelbeTecRequest req)
        {
            this.LogPath = req.LogPath;
            this.Host = req.GC_Host1;
            this.Port = req.GC_Port1;
            this.Host2 = req.GC_Host2;
            this.Port2 = req.GC_Port2;
            this.UserId = req.GC_UserId;
            this.Password = req.GC_UserPw;
            this.TimeoutInMs = req.GC_Timeout;
            this.TransactionCode = req.NoCheck.ToString();
            this.Language = (req.Language == 0 ? "fr" : "en");
            this.Card = Help.SanitiseCardNum(req.NoCard);
            this.PIN = req.PIN;
        }

        protected string LogPath { get; private set; }
        protected string Host { get; private set; }
        protected int Port { get; private set; }
        protected string Host2 { get; private set; }
        protected int Port2 { get; private set; }
        public string UserId { get; private set; }
        public string Password { get; private set; }
        protected int TimeoutInMs { get; private set; }
        /// <summary>
        /// True for activation and increment, false for balance.
        /// </summary>
        public abstract bool CanReverse { get; }
        public string TransactionCode { get; private set; }
        public string Language { get; private set; }
        public string Card { get; private set; }
        public string PIN { get; private set; }
        /// <summary>
        /// True whenever a secondary host is set; the secondary port is not checked.
        /// </summary>
        public bool HasFallback => !string.IsNullOrEmpty(this.Host2);

        public abstract (Resp, Error) Send(IVelbeTecRequest req, string iter, bool fallback);

        /// <summary>
        /// On a transport error the response is default (null) and only the Error matters.
        /// Otherwise the Error is whatever Deserialise returns, so null means the reply parsed,
        /// approved or not. Translations here come from the caller's numeric language, not from the
        /// Language string.
        /// </summary>
        protected (Resp, Error) Send(IVelbeTecRequest req, Req body, bool fallback)
        {
            var (reqBytes, logStr) = body.Serialise();
            var tl = Translations.Translation.For((LanvaliaEftCardLanguage)req.Language);
            var (respBytes, err) = SendInternal(fallback, reqBytes, tl, logStr);
            if (err != null)
            {
                return (default(Resp), err);
            }
            var resp = (Resp)Activator.CreateInstance(typeof(Resp));
            return (resp, resp.Deserialise(tl, respBytes));
        }

        /// <summary>
        /// Accepts the certificate only when no policy errors were reported; otherwise
        /// AuthenticateAsClient throws and the outer catch returns a reversible Error.
        /// </summary>
        private bool CertificateValidationCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The fallback flag selects the secondary host and port, and "H1" or "H2" labels each log
        /// line. The result is either the reply bytes with a null Error, or null bytes with an
        /// Error.
        /// </summary>
        private (byte[], Error) SendInternal(bool fallback, byte[] reqBytes, Translations.ITranslations tl, string logStr)
        {
            var host = fallback ? this.Host2 : this.Host;
            var port = fallback ? this.Port2 : this.Port;
            var hname = fallback ? "H2" : "H1";

            TcpClient client = null;
            try
            {
                // The constructor connects synchronously; failing here means nothing was sent,
                // hence fallback rather than reversal.
                client = new TcpClient(host, port);
            }
            catch (Exception ex)
            {
                Log("***Erreur: " + ex.ToString());
                Log("Bad host " + hname);
                return (null, new Error(ex).WithFallback());
            }

            // Only one Read is made, so the result holds at most 2000 bytes and only what that
            // call returned.
            var resBytes = new byte[2000];
            try
            {
                // With leaveInnerStreamOpen false, disposing the TLS stream also closes the
                // network stream.
                using (var secureStream = new SslStream(client.GetStream(), false, CertificateValidationCallback, null))
                {
                    Log(hname + " <- " + logStr);
                    // A read exceeding this surfaces as an IOException wrapping a SocketException
                    // with TimedOut, which the catches map to the translated timeout text.
                    secureStream.ReadTimeout = this.TimeoutInMs;
                    secureStream.AuthenticateAsClient(host); //receive and send data securely using secureStream

                    secureStream.Write(reqBytes);
                    try
                    {
                        // n is the count received. Zero yields an empty array, which Split turns
                        // into no fields, so Deserialise returns the invalid-response Error.
                        var n = secureStream.Read(resBytes, 0, resBytes.Length);
                        // The log shows the buffer up to its first ETX, while the returned slice
                        // uses n.
                        Log(hname + " -> " + ToLogRecv(resBytes));

                        var slice = resBytes.AsEnumerable();
                        slice = slice.Take(n);
                        return (slice.ToArray(), null);
                    }
                    catch (Exception ex)
                    {
                        Log("***Erreur: " + ex.ToString());

                        // A timeout is recognised only as an IOException whose inner exception is
                        // a SocketException with TimedOut. Any other receive failure keeps the
                        // exception message. Both cases are reversible because the request was
                        // already written.
                        if (ex is IOException ioEx)
                        {
                            if (ioEx?.InnerException is SocketException sex)
                            {
                                if (sex?.SocketErrorCode == SocketError.TimedOut)
                                {
                                    return (null, new Error(tl.ERR_TIMEDOUT).WithReverse());
                                }
                            }
                        }
                        // receive
                        return (null, new Error(ex).WithReverse());
                    }
                }
            }
            catch (Exception ex)
            {
                Log("***Erreur: " + ex.ToString());

                // Covers stream creation, the TLS handshake and the write, with the same timeout
                // mapping; the error is still marked reversible.
                if (ex is IOException ioEx)
                {
                    if (ioEx?.InnerException is SocketException sex)
                    {
                        if (sex?.SocketErrorCode == SocketError.TimedOut)
                        {
                            return (null, new Error(tl.ERR_TIMEDOUT).WithReverse());
                        }
                    }
                }
                // send or construct
                return (null, new Error(ex).WithReverse());
            }
        }

        /// <summary>
        /// Skips leading STX bytes, keeps bytes up to the first ETX, decodes them and masks any PIN
        /// in the reference field.
        /// </summary>
        private string ToLogRecv(byte[] data)
        {
            var dataBytes = data
                .SkipWhile(x => x == 0x02) // skip start record
                .TakeWhile(x => x != 0x03); // take until end record
            return MaskReplyPin(Help.Encoder.GetString(dataBytes.ToArray()));
        }

        private static string MaskReplyPin(string text)
        {
            // On success the reference field may carry ":PIN"; the part after ':' is replaced by 'x'.
            var fields = text.Split(Convert.ToChar(0x1C));
            // Unlike Split, the first field is still present here, so index 2 is the result and
            // index 3 the reference. Fields H, T9, 0, R55:1234 become H, T9, 0, R55:xxxx; a
            // declined reply is left unchanged.
            if (fields.Length > 3 && fields[2] == "0")
            {
                var i = fields[3].IndexOf(':');
                if (i >= 0)
                    fields[3] = fields[3].Substring(0, i + 1) + new string('x', fields[3].Length - i - 1);
            }
            return string.Join(Convert.ToChar(0x1C).ToString(), fields);
        }

        /// <summary>
        /// Replaces every occurrence of user id, password, card and PIN with x's of equal length
        /// before writing to LogPath. Empty values are skipped because string.Replace rejects an
        /// empty search string.
        /// </summary>
        protected void Log(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;

            if (!string.IsNullOrEmpty(UserId))
                data = data.Replace(UserId, new string('x', UserId.Length));
            if (!string.IsNullOrEmpty(Password))
                data = data.Replace(Password, new string('x', Password.Length));
            if (!string.IsNullOrEmpty(Card))
                data = data.Replace(Card, new string('x', Card.Length));
            if (!string.IsNullOrEmpty(PIN))
                data = data.Replace(PIN, new string('x', PIN.Length));
            LogToFile(data, LogPath);
        }
    }

    public class ActivateResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        public string Result { get; set; }
        public string Reference { get; set; }
        public string PIN { get; set; }
        public string ErrorMessage { get; set; }
        public int Balance { get; set; }
        public string ExpirationDate { get; set; }
        public string ReceiptMessage { get; set; }

        /// <summary>
        /// Needs at least three fields after Split, otherwise it returns the invalid-response
        /// Error. With result "0", the following optional fields are reference, balance, expiry and
        /// receipt message; with any other result, the third field is the error text. Both paths
        /// return null.
        /// </summary>
        public override Error Deserialise(Translations.ITranslations tl, byte[] data)
        {
            var resp = Split(data);
            if (resp == null || resp.Length < 3)
                return new Error(tl.MSG_INVALID_RESPONSE);
            if (resp.Length > 0) TransactionCode = resp[0];
            if (resp.Length > 1) Result = resp[1];

            if (Result == "0")
            {
                if (resp.Length > 2)
                {
                    Reference = resp[2];
                    // "R55:1234" splits into Reference "R55" and PIN "1234"; with several colons
                    // only the first two pieces are kept.
                    if (!string.IsNullOrEmpty(Reference) && (Reference.Contains(':') == true))
                    {
                        var parts = Reference.Split(':');
                        if (parts != null && (parts.Length > 1))
                        {
                            Reference = parts[0];
                            PIN = parts[1];
                        }
                    }
                }
                if (resp.Length > 3)
                {
                    // Amounts arrive as decimal text and are stored in cents, so "25.00" becomes
                    // 2500; an unparsable balance becomes 0, not an error.
                    this.Balance = Help.ReadAmount(resp[3]) ?? 0;
                }
                if (resp.Length > 4)
                {
                    this.ExpirationDate = resp[4];
                }
                if (resp.Length > 5)
                {
                    this.ReceiptMessage = resp[5];
                }
            }
            else
            {
                if (resp.Length > 2)
                {
                    ErrorMessage = resp[2];
                }
            }
            return null;
        }

        public override bool IsSuccess => Result == "0";

        public string GetLabel(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return tl.TXT_ACTIVATE;
        }

        public string GetTransactionId(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return Reference;
        }

        /// <summary>
        /// Adds expiry only when returned and always adds the balance converted back from cents, so
        /// 2500 prints "$25.00".
        /// </summary>
        public void PutBody(Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder)
        {
            if (!string.IsNullOrEmpty(ExpirationDate))
            {
                builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
            }

            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(this.Balance), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
        }

        /// <summary>
        /// Returns approval, the host's error text and the receipt message; approval is false for
        /// any result other than "0".
        /// </summary>
        public (bool?, string, string) GetResult()
        {
            return (this.Result == "0", this.ErrorMessage, this.ReceiptMessage);
        }
    }
    public class ActivateRequest : RequestBase
    {
        private string Iter { get; }
        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }
        public string Amount { get; set; }

        internal ActivateRequest(IRequester req, string iter, string amount)
        {
            this.Iter = iter;
            this.Language = req.Language;
            this.TransactionCode = req.TransactionCode;
            this.UserId = req.UserId;
            this.Password = req.Password;
            this.Card = req.Card;
            this.PIN = req.PIN;
            this.Amount = amount;
        }

        /// <summary>
        /// Fields are positional: language, transaction code, user id, password, card, amount, two
        /// empty slots, then PIN. The empty strings still emit FS, which keeps PIN in its position.
        /// </summary>
        public override (byte[], string) Serialise()
            => base.Serialise(TransactionType.ACTIVATE, this.Iter,
                this.Language, this.TransactionCode, this.UserId, this.Password,
                this.Card, this.Amount, "", "", this.PIN);
    }

    internal class GcGivexActivate : GcGivexBase<ActivateRequest, ActivateResponse>
    {
        public GcGivexActivate(IVelbeTecRequest req) : base(req)
        {
        }

        public override bool CanReverse { get => true; }

        public override (ActivateResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            // Converts cents to decimal text, so 1050 becomes "10.50".
            return Send(req, new ActivateRequest(this, iter, Help.FormatAmount(req.Amount)), fallback);
        }
    }

    public class BalanceResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        // "MM_code de rÃ©ponse AUTHORIZED" [0] ou REJECTED [1]
        public string Result { get; set; }
        // Solde disponible sur la carte cadeau
        public int Balance { get; set; }
        public string ErrorMessage { get; set; }

        public string PointsBalance { get; set; }

        public string ExpirationDate { get; set; }

        public string CurrencyCode { get; set; }

        public string MemberName { get; set; }

        public string ReceiptMessage { get; set; }


        /// <summary>
        /// Same three-field minimum, but with result "0" the balance is mandatory: unparsable text
        /// returns the invalid-response Error. Points, expiry, currency, member name and receipt
        /// message follow as optional fields four to eight.
        /// </summary>
        public override Error Deserialise(Translations.ITranslations tl, byte[] data)
        {
            var resp = Split(data);
            if (resp == null || resp.Length < 3)
                return new Error(tl.MSG_INVALID_RESPONSE);

            if (resp.Length > 0) TransactionCode = resp[0];
            if (resp.Length > 1) Result = resp[1];
            if (Result == "0")
            {
                if (resp.Length > 2)
                {
                    var balance = Help.ReadAmount(resp[2]);

                    if (balance == null)
                        return new Error(tl.MSG_INVALID_RESPONSE);
                    this.Balance = balance.Value;
                }
                if (resp.Length > 3)
                {
                    this.PointsBalance = resp[3];
                }
                if (resp.Length > 4)
                {
                    this.ExpirationDate = resp[4];
                }
                if (resp.Length > 5)
                {
                    this.CurrencyCode = resp[5];
                }
                if (resp.Length > 6)
                {
                    this.MemberName = resp[6];
                }
                if (resp.Length > 7)
                {
                    this.ReceiptMessage = resp[7];
                }
            }
            else
            {
                if (resp.Length > 2)
                {
                    ErrorMessage = resp[2];
                }
            }
            return null;
        }

        public override bool IsSuccess => Result == "0";

        public string GetLabel(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return tl.TXT_SECUREBALANCE;
        }

        public string GetTransactionId(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return null;
        }

        public void PutBody(Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder)
        {
            if (!string.IsNullOrEmpty(ExpirationDate))
            {
                builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
            }
            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(this.Balance), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
        }

        /// <summary>
        /// The approval slot is null, unlike activation and increment, so only the messages come
        /// back.
        /// </summary>
        public (bool?, string, string) GetResult()
        {
            return (null, this.ErrorMessage, this.ReceiptMessage);
        }
    }
    public class BalanceRequest : RequestBase
    {
        private string Iter { get; }
        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }

        internal BalanceRequest(IRequester req, string iter)
        {
            this.Iter = iter;
            this.Language = req.Language;
            this.TransactionCode = req.TransactionCode;
            this.UserId = req.UserId;
            this.Password = req.Password;
            this.Card = req.Card;
            this.PIN = req.PIN;
        }

        /// <summary>
        /// Fields are language, transaction code, user id, password, card and PIN, with no amount
        /// and no empty slots.
        /// </summary>
        public override (byte[], string) Serialise()
            => base.Serialise(TransactionType.SECURE_BALANCE, this.Iter,
                this.Language, this.TransactionCode, this.UserId, this.Password,
                this.Card, this.PIN);
    }

    internal class GcGivexBalance : GcGivexBase<BalanceRequest, BalanceResponse>
    {
        public GcGivexBalance(IVelbeTecRequest req) : base(req)
        {
        }

        public override bool CanReverse { get => false; }

        public override (BalanceResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            return Send(req, new BalanceRequest(this, iter), fallback);
        }
    }
    public class IncrementResponse : ResponseBase, IReceiptableResponse
    {
        public string TransactionCode { get; set; }
        public string Result { get; set; }
        public string Reference { get; set; }
        public string PIN { get; set; }
        public string ErrorMessage { get; set; }
        public string Card { get; set; }
        public int Balance { get; set; }
        public string ExpirationDate { get; set; }
        public string ReceiptMessage { get; set; }

        /// <summary>
        /// Parsed like ActivateResponse: same positions, the same reference:PIN split, and a
        /// balance of 0 when unparsable.
        /// </summary>
        public override Error Deserialise(Translations.ITranslations tl, byte[] data)
        {
            var resp = Split(data);
            if (resp == null || resp.Length < 3)
                return new Error(tl.MSG_INVALID_RESPONSE);
            if (resp.Length > 0) TransactionCode = resp[0];
            if (resp.Length > 1) Result = resp[1];

            if (Result == "0")
            {
                if (resp.Length > 2)
                {
                    Reference = resp[2];
                    if (!string.IsNullOrEmpty(Reference) && (Reference.Contains(':') == true))
                    {
                        var parts = Reference.Split(':');
                        if (parts != null && (parts.Length > 1))
                        {
                            Reference = parts[0];
                            PIN = parts[1];
                        }
                    }
                }
                if (resp.Length > 3)
                {
                    Balance = Help.ReadAmount(resp[3]) ?? 0;
                }
                if (resp.Length > 4)
                {
                    ExpirationDate = resp[4];
                }
                if (resp.Length > 5)
                {
                    ReceiptMessage = resp[5];
                }
            }
            else
            {
                if (resp.Length > 2)
                {
                    ErrorMessage = resp[2];
                }
            }
            return null;
        }

        public override bool IsSuccess => Result == "0";

        public string GetLabel(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return tl.TXT_INCREMENT;
        }

        public string GetTransactionId(Translations.ITranslations tl, IVelbeTecRequest req)
        {
            return Reference;
        }

        public void PutBody(Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder)
        {
            if (!string.IsNullOrEmpty(ExpirationDate))
            {
                builder.AddLeftRight(tl.LBL_EXPIRY, ExpirationDate, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
            }

            builder.AddLeftRight(tl.LBL_BALANCE, "$" + Help.FormatAmount(Balance), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
        }

        public (bool?, string, string) GetResult()
        {
            return (Result == "0", ErrorMessage, ReceiptMessage);
        }
    }
    public class IncrementRequest : RequestBase
    {
        private string Iter { get; }
        public string Language { get; set; }
        public string TransactionCode { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Card { get; set; }
        public string PIN { get; set; }
        public string Amount { get; set; }

        internal IncrementRequest(IRequester req, string iter, string amount)
        {
            this.Iter = iter;
            this.Language = req.Language;
            this.TransactionCode = req.TransactionCode;
            this.UserId = req.UserId;
            this.Password = req.Password;
            this.Card = req.Card;
            this.Amount = amount;
            this.PIN = req.PIN;
        }

        /// <summary>
        /// Like activation but without the two empty slots, so PIN follows the amount directly.
        /// </summary>
        public override (byte[], string) Serialise()
            => base.Serialise(TransactionType.INCREMENT, this.Iter,
                this.Language, this.TransactionCode, this.UserId, this.Password,
                this.Card, this.Amount, this.PIN);
    }

    internal class GcGivexIncrement : GcGivexBase<IncrementRequest, IncrementResponse>
    {
        public GcGivexIncrement(IVelbeTecRequest req) : base(req)
        {
        }

        public override bool CanReverse { get => true; }

        public override (IncrementResponse, Error) Send(IVelbeTecRequest req, string iter, bool fallback)
        {
            return Send(req, new IncrementRequest(this, iter, Help.FormatAmount(req.Amount)), fallback);
        }
    }
}
