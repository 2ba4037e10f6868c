/*
 * Plain data classes with no logic or validation. A PatTransaction wraps one PatPosRequest, which
 * groups a PatIdent, a PatPosDefaultInfo and a PatPayment, all of whose fields are strings.
 * PatPosAnswer carries mostly integer fields plus a list of PatChecks entries. Reference
 * properties stay null until a caller assigns them.
 */
using System.Collections.Generic;

namespace ZenmeTec
{
    public class PatTransaction
    {
        /// <summary>
        /// The only member, so an empty PatTransaction has a null request.
        /// </summary>
        public PatPosRequest PosRequest { get; set; }
    }

    public class PatPosRequest
    {
        public PatIdent Ident { get; set; }
        public PatPosDefaultInfo PosDefaultInfo { get; set; }
        /// <summary>
        /// Amounts here are strings, so this class does no parsing and accepts any text.
        /// </summary>
        public PatPayment Payment { get; set; }
    }

    public class PatIdent
    {
        public string Id { get; set; }
        public string TType { get; set; }
        public string TermSerialNo { get; set; }
        public string Ver { get; set; }
        public string Tid { get; set; }
    }

    public class PatPosDefaultInfo
    {
        public string Server { get; set; }
        public string Table { get; set; }
        public string Track2 { get; set; }
        public string Check { get; set; }
    }

    public class PatPayment
    {
        public string PAmt { get; set; }
        public string TAmt { get; set; }
        public string CBack { get; set; }
        public string SChrg { get; set; }
        public string CardType { get; set; }
        public string Acct { get; set; }
        public string Exp { get; set; }
        /// <summary>
        /// A second Track2 field exists on PatPosDefaultInfo; nothing in these classes keeps the
        /// two in sync.
        /// </summary>
        public string Track2 { get; set; }
        public string Edc { get; set; }
        public string RefNo { get; set; }
        public string OriginalRefNo { get; set; }
        public string PaymentNum { get; set; }
    }

    public class PatPosAnswer
    {
        public int Id { get; set; }
        public string NoSerial { get; set; }
        public int TransactionType { get; set; }
        public int NoServer { get; set; }
        public int NoCheck { get; set; }
        public int NoTable { get; set; }
        public int Result { get; set; }
        public string Track2 { get; set; }
        public string PosVersion { get; set; }
        /// <summary>
        /// No list is created by default, so code reading Checks must handle null.
        /// </summary>
        public List<PatChecks> Checks { get; set; }

    }

    public class PatChecks
    {
        public int NoTable { get; set; }
        public int NoCheck { get; set; }
        public string TableName { get; set; }
        public string CheckName { get; set; }
        /// <summary>
        /// Integer here, unlike the string amounts in PatPayment, so values moving between the two
        /// need conversion.
        /// </summary>
        public int Amount { get; set; }
        public string RefNo { get; set; }
        public string TerminalSerialNumber { get; set; }
        public int TaxAmount { get; set; }
        public int MaxSplits { get; set; }
        public string CardNumber { get; set; }
        public int CardType { get; set; }
        public int PaymentNumber { get; set; }
    }
}
