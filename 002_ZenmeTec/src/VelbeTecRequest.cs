/*
 * Carries every input field that the gateway's processors read, as a flat set of auto-properties
 * grouped by prefix (GC_, LOY_, CPN_, BIN_, with INTERNAL_ values last). The coupon processor, for
 * instance, reads TransactionType, Language, PipeNumber, NoStation, NoEmployee, NameEmployee,
 * Coupon and LogPath from the request, and the CPN_ settings from the separate pipeValues object.
 * Numeric and DateTime fields take their type defaults (0, false, DateTime.MinValue) when absent,
 * and code such as the coupon timeout treats 0 as "use the default". An explicit JSON null
 * replaces a string, list or array initialiser with null.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;

namespace ZenmeTec
{
    /// <summary>
    /// The request NativeMethods fills from the POS JSON (keys are the property names). Strings
    /// start empty, lists and arrays start empty and TipEntry is set, so a field the POS leaves out
    /// reads as empty rather than null. ComDetail is a live port and is never serialised.
    /// </summary>
    public class VelbeTecRequest : IVelbeTecRequest
    {
        public short PaymentNumber { get; set; }
        public int Acquirer { get; set; }
        public int AcquirerGC { get; set; }
        public int AcquirerLoy { get; set; }
        public int AcquirerCoupons { get; set; }
        /// <summary>
        /// Compared with LanvaliaEftTypeTransaction values cast to int to choose the branch, and
        /// copied unchanged into the response by SetHeader.
        /// </summary>
        public int TransactionType { get; set; }
        public int Amount { get; set; }
        public int CurrencyCode { get; set; }
        public int NoCheck { get; set; }
        public bool NeedResponse { get; set; }
        public byte PaymentMode { get; set; }
        public byte PaymentType { get; set; }
        public string PrivateData { get; set; } = "";
        public bool ImmediateAnswer { get; set; }
        public bool ForceOnline { get; set; }
        public string NoTransaction { get; set; } = "";
        public int DeviceModel { get; set; }
        /// <summary>
        /// Key of the static lastCoupons dictionary, so every request with the same pipe number
        /// shares one stored coupon.
        /// </summary>
        public int PipeNumber { get; set; }
        /// <summary>
        /// Only the French LanvaliaEftCardLanguage value switches messages to French; 0 or any
        /// other value gives English.
        /// </summary>
        public int Language { get; set; }
        public int Amount2 { get; set; }
        public int Tip { get; set; }
        public int NoBatch { get; set; }
        public int CardGroup { get; set; }
        public string NoCard { get; set; } = "";
        public string PIN { get; set; } = "";
        /// <summary>
        /// Written as a number both in the coupon list query and in the apply body, where it is 0
        /// when the POS omits it.
        /// </summary>
        public int NoEmployee { get; set; }
        /// <summary>
        /// Starts empty, so the `?? ""` in the coupon list query matters only when the POS sends an
        /// explicit null.
        /// </summary>
        public string NameEmployee { get; set; } = "";
        public string SearchString { get; set; } = "";
        public int SearchType { get; set; }
        public int MemberId { get; set; }
        public int CouponId { get; set; }
        /// <summary>
        /// Sent as the station parameter and the station field in coupon calls.
        /// </summary>
        public int NoStation { get; set; }
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public int OriginalLanguage { get; set; }
        public int ProfileLanguage { get; set; }
        public int RedemptionAmount { get; set; }
        public int DiscountAmount { get; set; }
        public int NoItem { get; set; }
        public int DiscountId { get; set; }
        public int DiscountType { get; set; }
        public int AvailableScreenWidth { get; set; }
        public string Reward { get; set; } = "";
        public string RewardDetail { get; set; } = "";
        public string Item { get; set; } = "";
        public int CardType { get; set; }
        public string Expiration { get; set; } = "";
        /// <summary>
        /// The coupon code sent as "coupon" in the apply body; it is sent as "" when the POS leaves
        /// it out.
        /// </summary>
        public string Coupon { get; set; } = "";
        public string PipeName { get; set; } = "";
        public int Cashback { get; set; }
        public int TipAmount { get; set; }
        public string ExtConfig { get; set; } = "";
        public int Operation { get; set; }
        public int SurchargeFees { get; set; }
        /// <summary>
        /// Unsigned, and copied into the response's NoPort by SetHeader.
        /// </summary>
        public uint NoPort { get; set; }
        public uint BaudRate { get; set; }
        public uint ByteSize { get; set; }
        public uint Parity { get; set; }
        public uint StopBits { get; set; }
        public uint FlowControl { get; set; }
        /// <summary>
        /// This is a different value from CPN_Timeout; the coupon calls take their timeout from
        /// CPN_Timeout only.
        /// </summary>
        public uint Timeout { get; set; }
        public int CommunicationType { get; set; }
        public string IpAddress { get; set; } = "";
        public int PrintOnPOS { get; set; }
        /// <summary>
        /// Passed to LogToFile and to the HTTP helper, which both write their log lines to this
        /// path.
        /// </summary>
        public string LogPath { get; set; } = "";
        public string NoMerchant { get; set; } = "";
        public int NoCheckToReverse { get; set; }
        public int NoStationToReverse { get; set; }
        public string Footer1 { get; set; } = "";
        public string Footer2 { get; set; } = "";
        public string Footer3 { get; set; } = "";
        public string Footer4 { get; set; } = "";
        /// <summary>
        /// Reads DateTime.MinValue when the POS omits it.
        /// </summary>
        public DateTime TransactionTime { get; set; }
        public string Authorization { get; set; } = "";
        public string NoDevice { get; set; } = "";
        public string Token { get; set; } = "";
        public string TokenData { get; set; } = "";
        public string CfgAddressA { get; set; } = "";
        public string CfgAddressB { get; set; } = "";
        public int CfgPortA { get; set; }
        public int CfgPortB { get; set; }
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public int ManualEntry { get; set; }
        public int PrintClerkId { get; set; }
        public int AskForTip { get; set; }
        public int AskForCashback { get; set; }
        public int OriginalTransactionType { get; set; }
        public int OriginalAmount { get; set; }
        /// <summary>
        /// JsonIgnore makes Newtonsoft skip this property when both reading and writing, so a
        /// request built from JSON has it null until code sets it.
        /// </summary>
        [JsonIgnore]
        public SerialPort ComDetail { get; set; }
        /// <summary>
        /// Each request gets its own TerminalTipEntry instance, so changing one request's tip entry
        /// never affects another request.
        /// </summary>
        public TerminalTipEntry TipEntry { get; set; } = new TerminalTipEntry();
        public int TotalBeforeTaxes { get; set; }
        public int TotalAmount { get; set; }
        public int IsGiftTransactionManagedByEft { get; set; }
        public int LanvaliaLicence { get; set; }
        public int GC_Timeout { get; set; }
        public string GC_Host1 { get; set; } = "";
        public int GC_Port1 { get; set; }
        public string GC_Host2 { get; set; } = "";
        public int GC_Port2 { get; set; }
        public string GC_UserId { get; set; } = "";
        public string GC_UserPw { get; set; } = "";
        public string GC_Token { get; set; } = "";
        public string GC_Branch { get; set; } = "";
        public string GC_NoDevice { get; set; } = "";
        public string GC_ApiKey { get; set; } = "";
        public int LOY_Timeout { get; set; }
        public string LOY_Host1 { get; set; } = "";
        public int LOY_Port1 { get; set; }
        public string LOY_AppHost { get; set; } = "";
        public int LOY_Port2 { get; set; }
        public string LOY_UserId { get; set; } = "";
        public string LOY_UserPw { get; set; } = "";
        public string LOY_Branch { get; set; } = "";
        public string LOY_AppUser { get; set; } = "";
        public string LOY_AppPw { get; set; } = "";
        public string LOY_AppKey { get; set; } = "";
        public string LOY_AppFormat { get; set; } = "";
        public string LOY_NoDevice { get; set; } = "";
        public string LOY_Token { get; set; } = "";
        public long LOY_Internal { get; set; }
        public int LOY_PtsEarned { get; set; }
        public int LOY_PortionPromoPts { get; set; }
        public int LOY_PtsEarnedDollars { get; set; }
        public int LOY_RewardEarned { get; set; }
        public int LOY_PtsTotal { get; set; }
        public int LOY_PtsTotalDollars { get; set; }
        public int LOY_PtsAvailable { get; set; }
        public int LOY_PtsAvailableDollars { get; set; }
        public int LOY_RewardAvailable { get; set; }
        public int LOY_RewardProgress { get; set; }
        public int LOY_RewardExpiry { get; set; }
        public int LOY_RegistrationStatus { get; set; }
        public int LOY_PrintRewardReceipt { get; set; }
        public int LOY_PrintAccumulationReceipt { get; set; }
        public int LOY_TenantID { get; set; }
        public int LOY_CashlessID { get; set; }
        public string LOY_ClientSecret { get; set; } = "";
        /// <summary>
        /// Each instance gets its own empty array; a POS value replaces it rather than appending to
        /// it.
        /// </summary>
        public string[] LOY_Rewards { get; set; } = new string[0];
        public string[] LOY_Discounts { get; set; } = new string[0];
        public string[] LOY_Payments { get; set; } = new string[0];
        public List<Items> Items { get; set; } = new List<Items>();
        public List<Discounts> Discounts { get; set; } = new List<Discounts>();
        /// <summary>
        /// This property has no initialiser, unlike the lists and arrays, so it reads null when the
        /// POS omits it.
        /// </summary>
        public OrderDetails LOY_OrderDetails { get; set; }
        /// <summary>
        /// Milliseconds; 0 selects the 15000 ms default in VcProcess.
        /// </summary>
        public int CPN_Timeout { get; set; }
        public string CPN_Host { get; set; } = "";
        /// <summary>
        /// Sent as "Bearer " plus this token in the Authorization header of every coupon call.
        /// </summary>
        public string CPN_Token { get; set; } = "";
        /// <summary>
        /// Sent as its decimal text in the Licence header.
        /// </summary>
        public int CPN_Licence { get; set; }
        /// <summary>
        /// Only the value 1 selects https; 0, 2 or any other value gives http.
        /// </summary>
        public int CPN_Secure { get; set; }
        /// <summary>
        /// The BIN_ fields have the same shape as the CPN_ fields and feed the same CreateRequest
        /// and HTTP helpers.
        /// </summary>
        public int BIN_Timeout { get; set; }
        public string BIN_Host { get; set; } = "";
        public string BIN_Token { get; set; } = "";
        public int BIN_Licence { get; set; }
        public int BIN_Secure { get; set; }
        public string TerminalId { get; set; } = "";
        public string INTERNAL_GC_Token { get; set; } = "";
        /// <summary>
        /// Reads DateTime.MinValue when unset.
        /// </summary>
        public DateTime INTERNAL_GC_Token_Expiry { get; set; }
    }
}
