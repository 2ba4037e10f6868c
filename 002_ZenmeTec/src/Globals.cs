/*
 * Process-wide settings held as public static fields with no locking, so every reader and writer
 * in the process shares one copy. Each of the five lanes repeats the same eleven settings plus a
 * SerialPort, told apart only by the trailing digit. Numeric fields start at zero and the ports
 * start null until something assigns them; nothing here checks their ranges.
 */
using System;
using System.Configuration;
using System.IO.Ports;

namespace ZenmeTec
{
    /// <summary>
    /// Values shared by the whole gateway: the merchant name and address printed on receipts, the
    /// serial settings of each lane (pipe 1 to 5, read and written by EftProcess) and whether the
    /// POS may close MiriRen (app.config key ByPassCloseMiriRen, "true" refuses the close).
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Read once, when the class is first touched, so later app.config edits are not seen. A
        /// missing key gives null, which does not equal "true", so the default is false. "TRUE"
        /// matches because the comparison ignores case, but " true" with spaces does not.
        /// </summary>
        public static bool ByPassCloseMiriRen = string.Equals(ConfigurationManager.AppSettings["ByPassCloseMiriRen"], "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Starts as "" rather than null, so string methods called before assignment do not throw.
        /// </summary>
        public static string MerchantName = "";
        public static string MerchantAddress1 = "";
        public static string MerchantAddress2 = "";

        // Voie 1
        public static uint TimeoutPipe1;
        public static uint BaudRate1;
        public static uint ByteSize1;
        public static uint Parity1;
        public static uint StopBits1;
        public static uint FlowControl1;
        public static uint NoPort1;
        public static int CommunicationType1;
        /// <summary>
        /// Initialised to "", like the merchant strings, while the other lane fields rely on
        /// default zero.
        /// </summary>
        public static string IpAddress1 = "";
        public static int Language1;
        public static int PrintOnPOS1;
        /// <summary>
        /// Null until assigned; nothing in this class opens or closes it.
        /// </summary>
        public static SerialPort PortPipe1;

        // Voie 2
        public static uint TimeoutPipe2;
        public static uint BaudRate2;
        public static uint ByteSize2;
        public static uint Parity2;
        public static uint StopBits2;
        public static uint FlowControl2;
        public static uint NoPort2;
        public static int CommunicationType2;
        public static string IpAddress2 = "";
        public static int Language2;
        public static int PrintOnPOS2;
        /// <summary>
        /// Lanes 2 to 5 mirror lane 1 field for field, so a new setting must be added to all five.
        /// </summary>
        public static SerialPort PortPipe2;

        // Voie 3
        public static uint TimeoutPipe3;
        public static uint BaudRate3;
        public static uint ByteSize3;
        public static uint Parity3;
        public static uint StopBits3;
        public static uint FlowControl3;
        public static uint NoPort3;
        public static int CommunicationType3;
        public static string IpAddress3 = "";
        public static int Language3;
        public static int PrintOnPOS3;
        public static SerialPort PortPipe3;

        // Voie 4
        public static uint TimeoutPipe4;
        public static uint BaudRate4;
        public static uint ByteSize4;
        public static uint Parity4;
        public static uint StopBits4;
        public static uint FlowControl4;
        public static uint NoPort4;
        public static int CommunicationType4;
        public static string IpAddress4 = "";
        public static int Language4;
        public static int PrintOnPOS4;
        public static SerialPort PortPipe4;

        // Voie 5
        public static uint TimeoutPipe5;
        public static uint BaudRate5;
        public static uint ByteSize5;
        public static uint Parity5;
        public static uint StopBits5;
        public static uint FlowControl5;
        public static uint NoPort5;
        public static int CommunicationType5;
        public static string IpAddress5 = "";
        public static int Language5;
        public static int PrintOnPOS5;
        /// <summary>
        /// The last lane; there is no array, so code choosing a lane must name the numbered field
        /// directly.
        /// </summary>
        public static SerialPort PortPipe5;
    }
}
