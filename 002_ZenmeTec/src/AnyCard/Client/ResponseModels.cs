/*
 * Defines the error and response shapes the client works with. Error holds a message taken from
 * text, a server reply or an exception; AuthenticationError is the subtype that makes WrapSend
 * refresh the token and retry. ResponseBase maps STATUS and MSG, TransactionResponseBase adds a
 * transaction id and a balance, and GenericResponse wraps a reply under a "response" key.
 */
using System;
using Newtonsoft.Json;

namespace ZenmeTec.AnyCard.Client
{
    public class GenericResponse<T> where T : ResponseBase
    {
        [JsonProperty("response")]
        public T Response { get; set; }
    }

    public class Error
    {
        public Error( string msg )
        {
            Message = msg;
        }
        /// <summary>
        /// Copies the server's MSG, which may be null; SetResponseFromError then uses an empty
        /// string in its place.
        /// </summary>
        public Error( ResponseBase resp )
        {
            Message = resp.Message;
        }
     
        public Error( Exception ex )
        {
            Message = ex.Message;
        }

        public string Message { get; set; }
    }

    public class AuthenticationError : Error
    {
        public AuthenticationError( ResponseBase resp )
            : base( resp )
        {
        }
    }

    /// <summary>
    /// Base class for ALL response objects;
    /// Every request succeeds or fails, and thus all responses include a status code.
    /// </summary>
    public class ResponseBase
    {
        [JsonProperty("STATUS")]
        public string Status { get; set; }
        [JsonProperty("MSG")]
        public string Message { get; set; }
    }
    /// <summary>
    /// Base class for responses that include transaction information.
    /// </summary>
    public class TransactionResponseBase : ResponseBase
    {
        /// <summary>
        /// A missing TRANSACTION_ID leaves 0, which GetTransactionId returns as "0", so the receipt
        /// still shows a transaction line.
        /// </summary>
        [JsonProperty("TRANSACTION_ID")]
        public long TransactionId { get; set; }
        [JsonProperty("BALANCE")]
        [JsonConverter(typeof(FormattedAmountConverter))]
        public FormattedAmount Balance { get; set; }   

        public FormattedAmount GetBalance()
        {
            return Balance;
        }

        public string GetTransactionId()
        {
            return TransactionId.ToString();
        }

        /// <summary>
        /// Empty, so transaction receipts add nothing after the card line.
        /// </summary>
        public void PutCardExtras( IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder builder )
        {

        }
    }

}
