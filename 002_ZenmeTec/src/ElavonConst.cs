namespace ZenmeTec
{
    /// <summary>
    /// Elavon SPSI protocol constants used to control the COM communication as
    /// well as specific messages are sent, received and displayed to the user.
    /// </summary>
    public static class ElavonConst
    {
        // acknowledgement (ACK) timeouts applied to sendPacket().

        /// <summary>
        /// set to 500ms between ACK & continuation of ACK.
        /// </summary>
        public const int ELAVON_SPSI_COM_CONTINUATION_TIMEOUT = 500; // in ms

        /// <summary>
        /// Elavon SPSI communication timeout.
        /// </summary>
        public const int ELAVON_SPSI_COM_TIMEOUT = 30;              // in sec

        /// <summary>
        /// Elavon SPSI ACK timeout.
        /// </summary>
        public const int ELAVON_SPSI_ACK_TIMEOUT = 1;              // 1 sec

        /// <summary>
        /// ELAVON_SPSI_PACKET_TMO is an inter-archable interval timer between each bytes that 
        /// are received. If no data is pending to be read before the time elapsed,
        /// sendPacket() will interpreat packet as invalid.
        /// </summary>
        public const int ELAVON_SPSI_PACKET_TMO = 5;            // 5 ms

        /// <summary>
        /// Maximum number of retries to Elavon SPSI COM port.
        /// </summary>
        public const int ELAVON_SPSI_MAX_RETRIES = 3;

        /// <summary>
        /// ELAVON_SPSI_MAC_PACKET_LEN is the maximum data size for sending and receiving
        /// COM packets.
        /// </summary>
        public const int ELAVON_SPSI_MAC_PACKET_LEN = 1024;

        // Elavon SPSI Response Message from the POS.

        /// <summary>
        /// The maximum amount of time the POS has to respond after receiving an
        /// ACK back from this system before a timeout error occurs.
        /// </summary>
        public const int ELAVON_SPSI_POS_RESPONSE_TMO = 20; // in sec
    }
}
