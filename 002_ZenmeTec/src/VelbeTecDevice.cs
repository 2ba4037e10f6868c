using System;
using System.Runtime.InteropServices;
using Ingenico.CLI;
using System.Windows.Forms;
using static Ingenico.CLI.CLI_Constants;
using System.Security;

namespace ZenmeTec
{
    /// <summary>
    /// The COM Guid values must stay fixed, or clients already registered against them can no
    /// longer create this class.
    /// </summary>
    [ComVisible(true)]
    [Guid("C24B7793-2333-4F7E-BF69-63704A445063")]
    [ComDefaultInterface(typeof(IVelbeTecDevice))]

    public class VelbeTecDevice : IVelbeTecDevice
    {
        /// <summary>
        /// Port Number for the communication
        /// </summary>
        int _ComPort = 0;
        /// <summary>
        /// ComPort is a class attribute that contains the port number for the communication between client and POS
        /// </summary>
        public int ComPort
        {
            get { return _ComPort; }
            set { _ComPort = value;  }
        }
        public string ComName
        {
            // Windows only accepts port names from COM10 up through the \\.\ device namespace
            // prefix.
            get { if (this.ComPort < 10)
                    return "COM" + this.ComPort;
                else
                    return @"\\.\COM" + this.ComPort;
            }
        }
        /// <summary>
        /// Model defines if we are using Moneris or Ingennico EMV
        /// </summary>
        int _Model;
        /// <summary>
        /// Model defines if we are using Moneris or Ingennico EMV
        /// </summary>
        public int Model
        {
            get { return _Model; }
            set { _Model = value; }
        }
        /// <summary>
        /// A Timeout is the number of milliseconds ellapsed for the serial port to disconnect
        /// </summary>
        int _TimeOut = 0;
        public int TimeOut
        {
            get { return _TimeOut; }
            set { _TimeOut = value; }
        }

        string _IpAddress = "";
        public string IpAddress
        {
            get { return _IpAddress; }
            set { _IpAddress = value; }
        }

        VelbeTecCommunicationType _commType = VelbeTecCommunicationType.Serial;
        public VelbeTecCommunicationType CommunicationMode
        {
            get { return _commType; }
            set { _commType = value; }
        }




        bool _PrintOnTerminal = false;
        public bool PrintOnTerminal
        {
            get { return _PrintOnTerminal; }
            set { _PrintOnTerminal = value; }
        }      
    }

    /// <summary>
    /// The leading zeros still make these decimal literals, so VOID is 30 and RECALL_MESSAGE is 91.
    /// </summary>
    public enum Transaction_Type_Moneris 
    { PURCHASE = 00,
        PRE_AUTH = 01,
        PRE_AUTH_COMPLETION = 02,
        REFUND = 03,
        PURCHASE_CORRECTION = 05,
        REFUND_CORRECTION = 06,
        BATCH_CLOSE = 20,
        BALANCE_INQUIRY = 60,
        RECALL_MESSAGE = 91,
        VOID = 30,
        REDEMPTION = 40
    }
    public enum Customer_Tender_Type_Moneris 
    {
        CREDIT = 01,
        DEBIT = 02,
        GIFT = 03,
        LOYALTY = 04,
        CASH = 05
    }

    /// <summary>
    /// COM clients bind to this interface by its Guid and member layout, so reordering or removing
    /// members breaks compiled clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("DACD4795-2560-4938-8D4F-1B5DC50AEE8E")]
    public interface IVelbeTecDevice
    {
        int ComPort { get; set; }
        string IpAddress { get; set; }
        int Model { get; set; }
        int TimeOut { get; set; }
        bool PrintOnTerminal { get; set; }
        VelbeTecCommunicationType CommunicationMode { get; set; }
    }
    public delegate void Some(string taskId, bool isError);

    [ComVisible(true)]
    public enum VelbeTecCommunicationType
    {
        /// <summary>
        /// The explicit values 1 and 2 are what COM callers pass, so 0 is not a valid mode.
        /// </summary>
        Serial = 1, TCPIP = 2
    }
}
