/*
 * Holds a flat set of settings that COM clients read and write through an interface with a fixed
 * GUID. Each property stores its value in a private backing field with no validation or
 * conversion, so the getter returns exactly what the last setter wrote. Strings start as empty,
 * numbers as zero and the time as DateTime.MinValue until a client sets them. No member reads or
 * combines another's value, so the properties can be set in any order and none depends on another.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenmeTec
{
    /// <summary>
    /// The interface GUID identifies this contract to COM. Clients bound to it rely on the GUID
    /// staying the same, as the class GUID does.
    /// </summary>
    [Guid("79DD9800-A533-4518-BE86-A6C431C18AC2")]
    [ComVisible(true)]
    public interface IVelbeTecPipeValues
    {
        /// <summary>
        /// The interface has no InterfaceType attribute, so COM sees it as dual by default, and
        /// early-bound clients depend on the declaration order of these members. New members belong
        /// at the end, because inserting or reordering shifts the slots that compiled clients call.
        /// </summary>
        UInt32 TimeoutPipe { get; set; }
        UInt32 PortPipe { get; set; }
        /// <summary>
        /// UInt32 members marshal as unsigned 4-byte integers, while the int members below marshal
        /// as signed ones.
        /// </summary>
        UInt32 BaudRate { get; set; }
        UInt32 ByteSize { get; set; }
        UInt32 Parity { get; set; }
        UInt32 StopBits { get; set; }
        UInt32 FlowControl { get; set; }
        UInt32 NoPort { get; set; }
        int CommunicationType { get; set; }
        /// <summary>
        /// Strings cross the COM boundary as BSTRs, and a client may pass a null one.
        /// </summary>
        string IpAddress { get; set; }
        int Language { get; set; }
        int PrintOnPOS { get; set; }
        /// <summary>
        /// DateTime marshals to COM as a DATE value.
        /// </summary>
        DateTime TransactionTime { get; set; }
        string LogPath { get; set; }
        int NoCheckToReverse { get; set; }
        string Header1 { get; set; }
        string Header2 { get; set; }
        string Header3 { get; set; }
        string Header4 { get; set; }
        string Footer1 { get; set; }
        string Footer2 { get; set; }
        string Footer3 { get; set; }
        string Footer4 { get; set; }
        string PrimaryHost { get; set; }
        string SecondaryHost { get; set; }
        UInt32 NoPort2 { get; set; }
        string UserId { get; set; }
        string UserPw { get; set; }
    }


    /// <summary>
    /// COM class for the settings. ComDefaultInterface makes late-bound clients see
    /// IVelbeTecPipeValues. The class GUID must stay stable for existing registrations.
    /// </summary>
    [Guid("5BED9F9E-8FD9-4313-A4CD-3426C2ADC544")]
    [ComDefaultInterface(typeof(IVelbeTecPipeValues))]
    [ComVisible(true)]
    public class VelbeTecPipeValues : IVelbeTecPipeValues
    {
        /// <summary>
        /// Each backing field is read and written only by its own property. Nothing else in the
        /// class touches them.
        /// </summary>
        private UInt32 _TimeoutPipe;
        private UInt32 _PortPipe;
        private UInt32 _BaudRate;
        private UInt32 _ByteSize;
        private UInt32 _Parity;
        private UInt32 _StopBits;
        private UInt32 _FlowControl;
        private UInt32 _NoPort;
        private int _CommunicationType;
        /// <summary>
        /// Strings start as empty rather than null, so a client that reads before setting gets an
        /// empty string. A setter can still store null afterwards.
        /// </summary>
        private string _IpAddress = "";
        private int _Language;
        private int _PrintOnPOS;
        /// <summary>
        /// Left at default(DateTime), which is DateTime.MinValue, until a client assigns a time.
        /// </summary>
        private DateTime _TransactionTime;
        private string _LogPath = "";
        private int _NoCheckToReverse;
        private string _Header1 = "";
        private string _Header2 = "";
        private string _Header3 = "";
        private string _Header4 = "";
        private string _Footer1 = "";
        private string _Footer2 = "";
        private string _Footer3 = "";
        private string _Footer4 = "";
        private string _PrimaryHost = "";
        private string _SecondaryHost = "";
        private UInt32 _NoPort2;
        private string _UserId = "";
        private string _UserPw = "";

        /// <summary>
        /// Stored exactly as given. The class applies no range or unit check to any of its numeric
        /// values.
        /// </summary>
        public UInt32 TimeoutPipe
        {
            get
            {
                return _TimeoutPipe;
            }
            set
            {
                _TimeoutPipe = value;
            }
        }
        public UInt32 PortPipe
        {
            get
            {
                return _PortPipe;
            }
            set
            {
                _PortPipe = value;

            }
        }
        
        /// <summary>
        /// BaudRate through FlowControl are kept as raw UInt32 values. This class neither maps them
        /// to named values nor checks them against each other.
        /// </summary>
        public UInt32 BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;

            }
        }
        
        public UInt32 ByteSize
        {
            get
            {
                return _ByteSize;
            }
            set
            {
                _ByteSize = value;

            }
        }
        
        public UInt32 Parity
        {
            get
            {
                return _Parity;
            }
            set
            {
                _Parity = value;

            }
        }
        
        public UInt32 StopBits
        {
            get
            {
                return _StopBits;
            }
            set
            {
                _StopBits = value;

            }
        }
        
        
        public UInt32 FlowControl
        {
            get
            {
                return _FlowControl;
            }
            set
            {
                _FlowControl = value;

            }
        }
        
        
        /// <summary>
        /// Independent of NoPort2, so setting one leaves the other unchanged.
        /// </summary>
        public UInt32 NoPort
        {
            get
            {
                return _NoPort;
            }
            set
            {
                _NoPort = value;

            }
        }
        
        
        /// <summary>
        /// A plain int with no enum behind it, so any value, negatives included, is kept.
        /// </summary>
        public int CommunicationType
        {
            get
            {
                return _CommunicationType;
            }
            set
            {
                _CommunicationType = value;
            }
        }
        
        
        /// <summary>
        /// Not parsed or checked as an address. Any string, including null or an empty string, is
        /// stored.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                _IpAddress = value;
            }
        }
        
        
         /// <summary>
         /// Another plain int kept without range checking, like CommunicationType.
         /// </summary>
         public int Language
        {
            get
            {
                return _Language;
            }
            set
            {
                _Language = value;
            }
        }
        
        
        /// <summary>
        /// Kept as an int rather than a bool, so values other than 0 and 1 are stored unchanged.
        /// </summary>
        public int PrintOnPOS
        {
            get
            {
                return _PrintOnPOS;
            }
            set
            {
                _PrintOnPOS = value;
            }
        }
        
        
        /// <summary>
        /// Holds only what the caller assigns. The class never stamps the current time itself.
        /// </summary>
        public DateTime TransactionTime
        {
            get
            {
                return _TransactionTime;
            }
            set
            {
                _TransactionTime = value;
            }
        }
        
        
        /// <summary>
        /// Only stored. Nothing here checks that the path exists or writes anything to it.
        /// </summary>
        public string LogPath
        {
            get
            {
                return _LogPath;
            }
            set
            {
                _LogPath = value;
            }
        }
        
        
        /// <summary>
        /// Stored as given, with no link to any other property of the class.
        /// </summary>
        public int NoCheckToReverse
        {
            get
            {
                return _NoCheckToReverse;
            }
            set
            {
                _NoCheckToReverse = value;
            }
        }
        
        
        /// <summary>
        /// The four header and four footer properties are independent strings. Nothing joins them,
        /// orders them or limits their length.
        /// </summary>
        public string Header1
        {
            get
            {
                return _Header1;
            }
            set
            {
                _Header1 = value;
            }
        }
        
        
        public string Header2
        {
            get
            {
                return _Header2;
            }
            set
            {
                _Header2 = value;
            }
        }
        
        
        public string Header3
        {
            get
            {
                return _Header3;
            }
            set
            {
                _Header3 = value;
            }
        }
        
        public string Header4
        {
            get
            {
                return _Header4;
            }
            set
            {
                _Header4 = value;
            }
        }
        
        /// <summary>
        /// Same pattern as the headers: empty until set, and null is accepted.
        /// </summary>
        public string Footer1
        {
            get
            {
                return _Footer1;
            }
            set
            {
                _Footer1 = value;
            }
        }
        
        
        public string Footer2
        {
            get
            {
                return _Footer2;
            }
            set
            {
                _Footer2 = value;
            }
        }
        
        
        
        public string Footer3
        {
            get
            {
                return _Footer3;
            }
            set
            {
                _Footer3 = value;
            }
        }
        
        
        
        public string Footer4
        {
            get
            {
                return _Footer4;
            }
            set
            {
                _Footer4 = value;
            }
        }
        
        
        /// <summary>
        /// PrimaryHost and SecondaryHost are stored independently. No fallback from one to the
        /// other happens in this class.
        /// </summary>
        public string PrimaryHost
        {
            get
            {
                return _PrimaryHost;
            }
            set
            {
                _PrimaryHost = value;
            }
        }
        
        
        
         public string SecondaryHost
        {
            get
            {
                return _SecondaryHost;
            }
            set
            {
                _SecondaryHost = value;
            }
        }
        
        
         /// <summary>
         /// Separate from NoPort, with no copying between the two.
         /// </summary>
         public UInt32 NoPort2
        {
            get
            {
                return _NoPort2;
            }
            set
            {
                _NoPort2 = value;

            }
        }


         /// <summary>
         /// Stored with no format or length check, like every string here.
         /// </summary>
         public string UserId
         {
             get
             {
                 return _UserId;
             }
             set
             {
                 _UserId = value;
             }
         }
         /// <summary>
         /// The getter returns the stored string unchanged to any COM client holding the object.
         /// </summary>
         public string UserPw
         {
             get
             {
                 return _UserPw;
             }
             set
             {
                 _UserPw = value;
             }
         }

    }
}
