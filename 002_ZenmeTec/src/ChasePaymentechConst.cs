/*
 * Integer timing, retry and packet-length settings for one processor link. No units are given
 * here, so check each caller before changing a value.
 */
namespace ZenmeTec
{
    public static class ChasePaymentechConst
    {
        public const int CP_SPSI_COM_CONTINUATION_TIMEOUT = 500;
        public const int CP_SPSI_COM_TIMEOUT = 30;
        public const int CP_SPSI_ACK_TIMEOUT = 1;
        public const int CP_SPSI_PACKET_TMO = 5;
        public const int CP_SPSI_MAX_RETRIES = 3;
        public const int CP_SPSI_MAC_PACKET_LEN = 1024;
        public const int CP_SPSI_POS_RESPONSE_TMO = 20;
    }
}
