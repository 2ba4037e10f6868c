namespace ZenmeTec
{
    /// <summary>
    /// First Data SPSI protocol constants used to control the COM communication as
    /// well as specific messages are sent, received and displayed to the user.
    /// </summary>
    public static class FirstDataConst
    {
        // Acknowledgement (ACK) timeouts applied to sendPacket().

        /// <summary>
        /// set to 500ms between ACK & continuation of ACK.
        /// </summary>
        public const int FD_SPSI_COM_CONTINUATION_TIMEOUT = 500; // in ms

        /// <summary>
        /// FD_SPSI_COM_TIMEOUT specifies the maximum amount of time the POS has to respond 
        /// after receiving an ACK back from this system before a timeout error occurs.
        /// Update from firstdata original = 15 sec
        /// </summary>
        public const int FD_SPSI_COM_TIMEOUT = 30;        
        
        /// <summary>
        /// FD_SPSI_ACK_TIMEOUT (a.k.a "ackTimer") indicates how long to wait for an ACK
        /// Since the timer is sent in seconds, we convert the value by 1000 since the gettimeofday()
        /// returns the time in milliseconds.
        /// Update from firstdata original = 5 sec
        /// </summary>
        public const int FD_SPSI_ACK_TIMEOUT = 5;
        
        /// <summary>
        /// FD_SPSI_PACKET_TMO has a more critical timing sequence. This inter-archable
        /// interval timer forces the loop to stop if packets are not sent or otherwise
        /// do not respond in a timely fashion.  This timer must be reset anytime data
        /// moves on the port.
        /// Update from firstdata original = 2 sec
        /// </summary>
        public const int FD_SPSI_PACKET_TMO = 2;            
        
        /// <summary>
        /// Maximum number of retries to First Data SPSI 
        /// </summary>
        public const int FD_SPSI_MAX_RETRIES = 6;

        // FD_SPSI_MAC_PACKET_LEN is the maximum data size for sending and receiving COM packets.
        public const int FD_SPSI_MAC_PACKET_LEN = 1024;
        /// <summary>
        /// Given in seconds, like FD_SPSI_COM_TIMEOUT, and shorter than it: 20 s against 30 s.
        /// </summary>
        public const int FD_SPSI_POS_RESPONSE_TMO = 20;             // Acceptable Seconds timeout for POS response information
        
        /// <summary>
        /// Given in seconds. A new transaction does not start until this pause has passed since the
        /// last one.
        /// </summary>
        public const int FD_SPSI_DELAY_BETWEEN_TRANSACTIONS = 3;    // Wait about 3 seconds before restarting any new transaction 

        // This string will be used for checking the special ACK response code from the POS, when an
        // ACK is being received for sending a First Data MAC support, the "ACK" code will contain the following:   
        public const string FD_SPSI_ACK_CODE = "00003ACK";     
    }
}
