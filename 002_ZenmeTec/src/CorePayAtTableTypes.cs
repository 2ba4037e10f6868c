namespace ZenmeTec.MonerisCAN.Utils.Json
{
    /// <summary>
    /// A pay-at-table request of the Moneris "Core" server (getTables, getTable, applyPayment), as
    /// CorePayAtTableDirect and CorePayAtTableCloud read it. Json.NET matches the camelCase keys.
    /// </summary>
    public class CorePayAtTableResponse
    {
        public string Action { get; set; }
        public string RequestId { get; set; }
        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
        public CoreData Data { get; set; }

        public class CoreData
        {
            public CoreServer Server { get; set; }
            public string TableId { get; set; }
            public CoreCheck Check { get; set; }
            public CorePayment Payment { get; set; }
        }

        public class CoreServer
        {
            public string ServerId { get; set; }
        }

        public class CoreCheck
        {
            public string TableId { get; set; }
            public string CheckId { get; set; }
        }

        /// <summary>
        /// Amounts in cents. Card is null for a payment that is not by card (TenderType tells).
        /// </summary>
        public class CorePayment
        {
            public int PaidAmount { get; set; }
            public int TipAmount { get; set; }
            public string TenderType { get; set; }
            public CoreCard Card { get; set; }
        }

        public class CoreCard
        {
            public string CardType { get; set; }
        }
    }
}

namespace ZenmeTec
{
    /// <summary>
    /// The POS answer to a pay-at-table request: the same message as PatPosAnswer.
    /// </summary>
    public class LanvaliaCoreAnswer : PatPosAnswer
    {
    }

    /// <summary>
    /// Pay-at-table transaction numbers (LanvaliaEftTypeTransaction PatGetChecks, PatApplyPayment).
    /// </summary>
    public enum TransType
    {
        TransGetTable = LanvaliaEftTypeTransaction.PatGetChecks,
        TransTablePaid = LanvaliaEftTypeTransaction.PatApplyPayment
    }

    public enum CardPaidType
    {
        CARD_UNKNOWN = 0
    }

    public enum TipType
    {
        IMPLICITE = 1
    }

    public enum TransResult
    {
        OK = 1
    }

    public enum PrintReceiptEnum
    {
        DO_NOT_PRINT = 0
    }
}
