/*
 * Fixed integer settings for a Global Payments SPSI link: several timeouts, a retry limit of 3 and
 * a packet length of 1024, with no units given.
 */
namespace ZenmeTec
{
    public static class GlobalPaymentsConst
    {
        public const int GP_SPSI_COM_CONTINUATION_TIMEOUT = 500;
        public const int GP_SPSI_COM_TIMEOUT = 30;
        public const int GP_SPSI_ACK_TIMEOUT = 1;
        public const int GP_SPSI_PACKET_TMO = 5;
        public const int GP_SPSI_MAX_RETRIES = 3;
        public const int GP_SPSI_MAC_PACKET_LEN = 1024;
        public const int GP_SPSI_POS_RESPONSE_TMO = 20;
    }
}
