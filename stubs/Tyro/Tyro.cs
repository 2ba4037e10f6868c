// Stand-in for the Tyro integrated-EFTPOS .NET SDK (Tyro.Integ, Tyro.Integ.Domain): plain result holders
// with only the members EFT.cs reads (PosResponseXmlModel's Tyro constructors). No terminal behind it.
using System.Collections.Generic;

namespace Tyro.Integ
{
    /// <summary>A finished terminal transaction as the SDK reports it.</summary>
    public class Transaction
    {
        public string Result { get; set; }
        public string ExtraData { get; set; }
        public string AuthorisationCode { get; set; }
        public string CardType { get; set; }
        public string TransactionReference { get; set; }
        public string ID { get; set; }
        /// <summary>Receipt texts; the first is the merchant copy, the second the customer copy.</summary>
        public List<string> Receipts { get; set; } = new List<string>();

        /// <summary>The additional data as XML, e.g. &lt;additional-data&gt;&lt;elided-pan&gt;…</summary>
        public string GetExtraData() { return ExtraData; }
        public string GetAuthorisationCode() { return AuthorisationCode; }
        public string GetCardType() { return CardType; }
        public string GetTransactionReference() { return TransactionReference; }
        public string GetID() { return ID; }
    }

    /// <summary>Result of closing an open tab.</summary>
    public interface ITabCompletionResult
    {
        bool ErrorOccurred();
        string GetResult();
        Domain.Error GetError();
    }
}

namespace Tyro.Integ.Domain
{
    public class Error
    {
        private readonly string message;
        private readonly string transactionId;
        private readonly bool transactionStarted;

        public Error(string message, string transactionId, bool transactionStarted)
        {
            this.message = message;
            this.transactionId = transactionId;
            this.transactionStarted = transactionStarted;
        }

        public string GetErrorMessage() { return message; }
        public string GetTransactionID() { return transactionId; }
        public bool IsTransactionStarted() { return transactionStarted; }
    }
}
