/*
 * Collects general English UI strings and three numeric error-code enums. The status labels end in
 * a colon and a tab so that a result can be placed after them. Error_Codes_Core,
 * Error_Codes_PayAtTable and Error_Codes_Lanvalia give every member an explicit value, so the
 * numbers carry the meaning, not the declaration order. They are distinct types and need a cast to
 * compare with each other or with an int.
 */
namespace ZenmeTec
{
    public static class GeneralEnglish
    {
        #region Dll_Commons

        // Common UX Labels
        public const string TXT_EXIT_MENU = "Exit";
        /// <summary>
        /// Ends in the letter v with no trailing space, so a version number appended directly
        /// follows it.
        /// </summary>
        public const string TXT_EXIT_VERSION = "VelPAY v";
        
        public const string MSG_OK = "OK";
        public const string MSG_CONNECTION_ERROR = "CONNECTION ERROR";
        public const string MSG_SUCCESS = "SUCCESS";
        public const string MSG_BAD_REQUEST = "BAD REQUEST";
        public const string MSG_ZERO_AMOUNT = "ZERO AMOUNT";
        public const string MSG_OPEN_PORT_OK = "OPEN PORT OK";
        public const string MSG_CLOSE_PORT_OK = "CLOSE PORT OK";
        public const string MSG_CANNOT_OPEN_PORT = "CANNOT OPEN PORT";
        public const string MSG_CANNOT_CLOSE_PORT = "CANNOT CLOSE PORT";
        /// <summary>
        /// Same text as TXT_COMMUNICATION_ERROR and TXT_TRANSACTION_NOT_COMPLETED in ElavonEnglish,
        /// yet these are separate constants that can change independently.
        /// </summary>
        public const string MSG_COMMUNICATION_ERROR = "COMMUNICATION ERROR";
        public const string MSG_TRANSACTION_NOT_COMPLETED = "TRANSACTION NOT COMPLETED";
        public const string MSG_TIMEOUT = "TIMEOUT";
        public const string MSG_UNKNOWN = "UNKNOWN";
        public const string MSG_NO_RECORDS_FOUND = "NO RECORDS FOUND";
        public const string MSG_NO_AMOUNT_AVAILABLE = "NO AMOUNT AVAILABLE";
        public const string MSG_BAD_CARD_TYPE = "BAD CARD TYPE";
        public const string MSG_NO_TOKEN = "MISSING COMMUNICATION TOKEN";
        /// <summary>
        /// Written in sentence case, like TXT_ERROR_CODE, unlike the uppercase MSG_ strings above.
        /// </summary>
        public const string MSG_NO_ERR_MSG_PROVIDED = "No error message provided";
        public const string TXT_OPERATION_NOT_SUPPORTED = "OPERATION NOT SUPPORTED";
        public const string TXT_TERMINAL_NOT_SUPPORTED = "TERMINAL NOT SUPPORTED";
        public const string TXT_MISSING_DDL = "A DLL IS MISSING";
        public const string TXT_ERROR_CODE = "Error Code";

        #endregion

        // Transaction Status
        public const string INFO_COMMUNICATION_STATE = "Communication state: \t";
        public const string INFO_PROFILE_SEARCH = "Profile search: \t";
        public const string INFO_CREATE_VIRTUAL_CARD = "Create virtual card: \t";
        public const string INFO_ACCUMULATION_CANCEL = "Accumulation cancel: \t";
        public const string INFO_REWARD_REDEMPTION_CANCEL = "Reward redemption cancel: \t";
        public const string INFO_REDEMPTION_CANCEL = "Redemption cancel: \t";
        public const string INFO_REWARD_REDEMPTION = "Reward redemption: \t";
        public const string INFO_CARD_INFO = "Card info: \t";
        public const string INFO_ACCUMULATION = "Accumulation: \t";
        public const string INFO_BALANCE = "Balance: \t";
        public const string INFO_POINTS_REDEMPTION = "Points redemption: \t";
        public const string INFO_DISCOUNT_PROMOS = "Discount promotions: \t";
        public const string INFO_CARD_ACTIVATION = "Card activation: \t";
        public const string INFO_RELOAD_CARD = "Reload card: \t";
        public const string INFO_REFUND_CARD = "Refund card: \t";
        public const string INFO_REDEMPTION = "Redemption: \t";
        public const string INFO_ACTIVATION_CANCEL = "Activation cancel: \t";
        public const string INFO_RELOAD_CANCEL = "Reload cancel: \t";
        public const string INFO_REFUND_CANCEL = "Refund cancel: \t";
        public const string INFO_EMPTY_CARD = "Empty a card: \t";
        public const string INFO_CREATE_PROFILE = "Create profile: \t";
    }

    /// <summary>
    /// Apart from OK at 200, the values run from 600 to 615 and then jump to 621. No member has the
    /// value 0, so a default value of this type matches no name.
    /// </summary>
    public enum Error_Codes_Core
    {

        // Connection Core <-> POS MW
        OK = 200,
        INTERNAL_ERROR = 600,
        INCORRECT_MSG_LENGTH = 601,
        JSON_PARSE_ERROR = 602,
        MISSING_SERVER_ID = 603,
        INVALID_SERVER_ID = 604,
        INVALID_SERVER_TRACKS = 605,
        MISSING_TABLE_ID = 606,
        INVALID_TABLE_ID = 607,
        MISSING_CHECK_ID = 608,
        INVALID_CHECK_ID = 609,
        MISSING_PAYMENT_OBJ = 610,
        INVALID_PAYMENT_OBJ = 611,
        MISSING_IDEMPOTENCYKEY = 612,
        INVALID_SPLIT_METHOD = 613,
        SERVER_NOT_FOUND = 614,

        /// <summary>
        /// Both names equal 615, so a value of 615 cannot show which condition occurred. Converting
        /// it to a string yields only one of the names, and a switch cannot list both as separate
        /// cases.
        /// </summary>
        NO_TABLE_FOUND = 615,
        NO_CHECK_FOUND = 615,

        TABLE_IN_USE = 621
    }

    /// <summary>
    /// Values are grouped by range: 1 is success, 101 is fatal, 3xx is the serial port, 4xx is
    /// sockets and IP, and 6xx is tags and formats. 801 to 934 cover servers, tables, checks,
    /// employees and payments, and 1001 upward cover request and response checks. No member is 0.
    /// </summary>
    public enum Error_Codes_PayAtTable
    {
        SUCCESS = 1,

        FATAL_ERROR = 101,

        /// <summary>
        /// In the serial group, the receive timeout (304) comes before the send timeout (305). In
        /// the IP group the order is reversed: send timeout 405, receive timeout 406. Match codes
        /// by name, not by their position within the group.
        /// </summary>
        UNABLE_TO_OPEN_SERIAL_PORT = 301,
        SERIAL_SEND_FAILED = 302,
        SERIAL_RECEIVE_FAILED = 303,
        SERIAL_RECEIVE_TIMEOUT = 304,
        SERIAL_SEND_TIMEOUT = 305,

        INVALID_SERVER_SOCKET = 401,
        SOCKET_INIT_FAILED = 402,
        IP_SEND_FAILED = 403,
        IP_RECEIVE_FAILED = 404,
        IP_SEND_TIMEOUT = 405,
        IP_RECEIVE_TIMEOUT = 406,

        INVALID_TAG_VALUES = 601,
        INVALID_VALUE_FOR_FORMAT = 602,

        /// <summary>
        /// Here this is 801, while the same-named member of Error_Codes_Core is 604.
        /// INVALID_SERVER_ID2 at 826 is a further separate code.
        /// </summary>
        INVALID_SERVER_ID = 801,
        INVALID_SQL_SERVER = 802,
        INVALID_POS_SERVER = 803,
        INVALID_RESPONSE = 804,
        INVALID_XML_RESPONSE = 805,
        INVALID_TENDER_ID = 806,
        /// <summary>
        /// A separate code from INVALID_AMOUNT_INFORMATION (1006) and INVALID_PURCHASE_AMOUNT
        /// (1007) further down.
        /// </summary>
        INVALID_AMOUNT = 807,
        NO_TABLES = 808,
        NO_CHECK = 809,
        /// <summary>
        /// Its value is 951 although it sits among the 801 to 828 codes, so a check over that range
        /// would not include it. It is also distinct from Table_Not_Found (877) and from
        /// TableDontExist (4) in Error_Codes_Lanvalia.
        /// </summary>
        TABLE_DOES_NOT_EXIST = 951,
        CHECK_DOES_NOT_EXIST = 810,
        INVALID_CREDIT_CARD = 811,
        INVALID_EXPIRY_DATE = 812,
        INVALID_DEPARTMENT = 813,
        INVALID_REQUEST = 814,
        INVALID_GUEST_CHECK = 815,
        INVALID_PAYMENT_SLIP = 816,
        INVALID_PAYMENT_RESP = 817,
        CLOSE_TABLE_FAILED = 818,
        INVALID_TYPE_OF_SERVICE = 819,
        INVALID_TERMINAL_ID = 820,
        INVALID_DLL_RESPONSE = 821,
        DLL_LOAD_FAILED = 822,
        TOO_MANY_TABLES = 823,
        INVALID_SERVER_NAME = 824,
        INVALID_TABLE_COUNT = 825,
        INVALID_SERVER_ID2 = 826,
        GUEST_CHECK_TOO_BIG = 827,
        INVALID_CHECK_BALANCE = 828,

        /// <summary>
        /// Mixed-case names start here, and the values run from 829 to 888 without a gap.
        /// </summary>
        Unauthorized_COM_Term = 829,
        Someone_Already_Logged_In = 830,
        Could_Not_Find_Employee_From_Id = 831,
        Invalid_Emp_Password = 832,
        Invalid_Mag_Card = 833,
        Emp_Logged_On_Other_Term = 834,
        No_One_Logged_In = 835,
        Already_Clocked_In = 836,
        To_Many_Shifts_Today = 837,
        Invalid_Jobcode_For_Emp = 838,
        Unknown_Emp_Clock_In_Error = 839,
        Not_Clocked_In = 840,
        Need_To_Checkout_First = 841,
        Unknown_Emp_Clock_Out_Error = 842,
        No_Checkout = 843,
        Already_Checked_out = 844,
        Invalid_Queue = 845,

        Invalid_Table = 846,
        Open_Checks_On_Table = 847,
        Table_Is_Closed = 848,
        Only_One_Check_Per_Table_Allowed = 849,

        Invalid_Check = 850,
        Check_Has_Unordered_Items = 851,
        Check_Not_Fully_Tendered = 852,
        Invalid_Payment = 853,
        No_Local_Printer = 854,
        Invalid_Tender = 855,
        Check_Is_Closed = 856,
        Check_Is_Empty = 857,

        Emp_Not_Assigned_To_Drawer = 858,
        Emp_Drawer_Not_Local = 859,

        Table_Active_On_Other_Term = 860,

        Invalid_Item = 861,
        No_Entry = 862,
        Invalid_Order_Mode = 863,
        Invalid_Void_Reason = 864,
        Invalid_Entry = 865,
        Unavailable_Item = 866,
        Invalid_Mod_Code = 867,
        Mod_Not_Auth_For_Parent_Item = 868,
        Mod_Reqs_Not_Met = 869,
        Item_Is_NOT_Open_Item = 870,
        Need_More_CC_Info = 871,
        Emp_Drawer_Not_Confirmed = 872,
        Jobcode_Cannot_Close_Checks = 873,
        Bad_CCTrack_Info = 874,

        Illegal_Declared_Tips_Amount = 875,
        Illegal_Declared_Cash_Amount = 876,

        Table_Not_Found = 877,
        /// <summary>
        /// Table_In_Use (878) is a different value from TABLE_IN_USE (621) in Error_Codes_Core and
        /// TableInUse (7) in Error_Codes_Lanvalia.
        /// </summary>
        Table_In_Use = 878,
        No_Local_Cashier = 879,
        Emp_Cannot_Tender_Cash = 880,
        Check_Is_Missing_Items_FromReqdCat = 881,
        Check_Has_Pending_Payments = 882,
        Check_Is_Full = 883,
        Could_Not_Print_Back_Off_GiftCert = 884,

        Too_Many_Checks_On_Table = 885,
        Entry_Already_Selected = 886,
        Invalid_Special_Message = 887,
        Invalid_Menu = 888,

        /// <summary>
        /// No member takes 889; numbering resumes here at 890 and runs without a gap to 934.
        /// </summary>
        No_Pivot_Seating = 890,
        Too_Many_Seats = 891,
        Not_Supported_In_QuickService = 892,

        Not_Supported_In_TableService = 893,

        Cannot_Adjust_Finalized_GiftCard = 894,
        Finalizing_Gift_Card = 895,
        Check_Is_From_Previous_Shift = 896,

        Employee_Is_CheckedOut = 897,

        Invalid_Exception_Modifier_Group = 898,
        Not_In_Exception_Modifier_Group = 899,

        No_Entries_Selected = 900,
        No_Entries_Moved = 901,

        Invalid_Comp_Type = 902,
        Invalid_Promotion = 903,
        Invalid_Comp = 904,
        Invalid_Promo = 905,

        FOHCOM_Currently_Busy = 906,
        FOHCOM_Server_Exception = 907,

        Check_Has_Payments_Pending_Signature_Verification = 908,

        Invalid_Parameter = 909,

        eFrequency_Invalid_Request = 910,
        eFrequency_Invalid_CardNumber = 911,
        eFrequency_Invalid_Prefix = 912,
        eFrequency_Require_Manager_Override = 913,
        eFrequency_Unknown_Error = 914,

        Manager_Not_Clocked_In = 915,
        Illegal_Break_Type_For_Shift = 916,
        Illegal_Combo_Of_Break_And_Paid_ForShift = 917,
        Employee_Cannot_Break_With_Open_Tables = 918,
        Employee_On_Break = 919,
        Invalid_Break_Type_For_Employee = 920,
        Employee_Is_Not_On_ABreak = 921,
        Enforced_Break_Times_NotMet = 922,

        Password_Has_Non_Numeric_Chars = 923,
        System_Not_Setup_To_Use_Passwords = 924,
        Password_Is_Less_Than_Min_Length = 925,
        Password_Is_Greater_Than_Max_Length = 926,

        Emp_Is_Magcard_Only = 927,
        Manager_Must_Clockout = 928,
        Magcard_Already_InUse = 929,
        No_Clear_Password_Rights = 930,
        Employee_Is_Terminated = 931,
        Employee_Is_Locked_On_Another_Terminal = 932,

        Emp_Currently_Clocked_In = 933,
        Emp_Cannot_Delete_Clockout_Emp_Has_NoShift = 934,

        /// <summary>
        /// Codes 1001 to 1019 cover request, property, batch and response checks.
        /// Log_Configuration_File_Missing at 1019 uses mixed case, while the rest of this block is
        /// uppercase.
        /// </summary>
        INSUFFICIENT_TERMINAL_INFO = 1001,
        INVALID_TRANSACTION_TYPE = 1002,
        INVALID_SERVER_INFORMATION = 1003,
        INSUFFICIENT_POS_INFORMATION = 1004,
        INSUFFICIENT_PAYMENT_INFORMATION = 1005,
        INVALID_AMOUNT_INFORMATION = 1006,
        INVALID_PURCHASE_AMOUNT = 1007,
        INVALID_LORDATIX_PROPERTY = 1008,
        INVALID_TENDER_VALUE = 1009,
        FORMAT_ERRORS_IN_RESPONSE = 1010,
        LORDATIX_PROPERTY_FILE_IN_USE_OR_LOST = 1011,
        INVALID_COMMAND = 1012,
        INSUFFICIENT_BATCH_INFORMATION = 1013,
        INCORRECT_BATCH_INFORMATION = 1014,
        INVALID_MATCH_FLAG = 1015,
        INVALID_HOST_RESPONSE_CODE = 1016,
        INVALID_DETAIL_ITEM = 1017,
        INVALID_DETAIL_INFO = 1018,
        Log_Configuration_File_Missing = 1019,

    };

    /// <summary>
    /// Values 1 to 8 with no gaps and no 0 member. Success shares the value 1 with
    /// Error_Codes_PayAtTable.SUCCESS, but as different enum types they compare only after a cast
    /// to int.
    /// </summary>
    public enum Error_Codes_Lanvalia
    {
        Success = 1,
        InvalidServer = 2,
        NoOpenTables = 3,
        TableDontExist = 4,
        CheckDontExist = 5,
        UnauthorizedServer = 6,
        TableInUse = 7,
        InternalError = 8
    };
}
