/*
 * Holds TD Bank terminal settings and code tables: timeout, retry and packet-size integers, tender
 * types, two pay-at-table request codes and the outcome codes.
 */
using System.Windows.Forms;

namespace ZenmeTec
{
    public static class TDBankConst
    {
        /// <summary>
        /// These ints carry no unit in their type and differ widely in scale, 500 against 1 or 5,
        /// so each must keep the scale its callers use.
        /// </summary>
        public const int TD_SPSI_COM_CONTINUATION_TIMEOUT = 500;
        public const int TD_SPSI_COM_TIMEOUT = 30;
        public const int TD_SPSI_ACK_TIMEOUT = 1;
        public const int TD_SPSI_PACKET_TMO = 5;
        public const int TD_SPSI_MAX_RETRIES = 3;
        public const int TD_SPSI_MAC_PACKET_LEN = 1024;
        public const int TD_SPSI_POS_RESPONSE_TMO = 20;
    }

    public enum Tender_Type_TDBank
    {
        /// <summary>
        /// Tender values skip 4 to 6; CASH is 7.
        /// </summary>
        ALL_CARD_TYPES = 0,
        DEBIT = 1,
        CREDIT = 2,
        GIFT = 3,
        CASH = 7
    }
    public enum TType_PayAtTable
    {
        GetTable = 45,
        ApplyPayment = 46
    }
    public enum Transaction_Status_TDBank
    {
        APPROVED = 0,
        PARTIAL_APPROVED = 1,
        DECLINED_BY_HOST_OR_BY_CARD = 10,
        COMMUNICATION_ERROR = 11,
        CANCELLED_BY_USER = 12,
        TIMED_OUT_ON_USER_INPUT = 13,
        TRANSACTION_NOT_COMPLETED = 14,
        BATCH_EMPTY = 15,
        DECLINED_BY_MERCHANT = 16,
        RECORD_NOT_FOUND = 17,
        TRANSACTION_ALREADY_VOIDED = 18,
        INVALID_ECR_PARAMETER = 30,
        BATTERY_LOW = 31,
        /// <summary>
        /// 40 and 41 go beyond the outcome numbers shared with the Chase Paymentech, Elavon and
        /// Global Payments enums, which stop at 31.
        /// </summary>
        CASH_DRAWER_SUCCESS = 40,
        CASH_DRAWER_FAILED = 41
    }
}
