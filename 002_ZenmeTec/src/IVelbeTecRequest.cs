/*
 * Declares the shape of an EFT request as a single interface of read-write properties with no
 * methods, so any implementing class is a mutable data carrier that a caller fills in and request
 * handling reads. The members cover the payment itself (amounts, tip, cashback, surcharge,
 * currency, card and employee data) and the link to the device (serial settings, IP address,
 * timeout, log path). Separate blocks configure gift cards, loyalty, CPN and BIN check, each with
 * its own timeout, host and credentials. Alongside its configuration, the loyalty block also
 * carries point and reward totals and the order's item and discount lists.
 */
using System;
using System.Collections.Generic;

using System.IO.Ports;


using System.Xml.Serialization;

namespace ZenmeTec
{
    // //////////////////////////////////
    // Interface EFT Request           //
    // //////////////////////////////////
    public interface IVelbeTecRequest
    {

        short PaymentNumber { get; set; }
        int Acquirer { get; set; }
        int AcquirerGC { get; set; }
        int AcquirerLoy { get; set; }
        int AcquirerCoupons { get; set; }
        int TransactionType { get; set; }
        /// <summary>
        /// Money values are held as ints rather than decimals, so they carry no fractional part.
        /// Whatever scale callers use must be the same for every amount field.
        /// </summary>
        int Amount { get; set; }
        int CurrencyCode { get; set; }
        int NoCheck { get; set; }
        bool NeedResponse { get; set; }
        byte PaymentMode { get; set; }
        byte PaymentType { get; set; }
        string PrivateData { get; set; }

        bool ImmediateAnswer { get; set; }
        bool ForceOnline { get; set; }
        string NoTransaction { get; set; }
        int DeviceModel { get; set; }
        int PipeNumber { get; set; }
        /// <summary>
        /// Language is an int, not one of the Language enums in this namespace. Those enums
        /// disagree on whether 0 means English or French, so the numbering used here has to be
        /// agreed by the code that sets and reads it.
        /// </summary>
        int Language { get; set; }
        int Amount2 { get; set; }
        int Tip { get; set; }
        int NoBatch { get; set; }
        int CardGroup { get; set; }
        string NoCard { get; set; }
        string PIN { get; set; }
        int NoEmployee { get; set; }
        string NameEmployee { get; set; }
        string SearchString { get; set; }
        int SearchType { get; set; }

        int MemberId { get; set; }
        int CouponId { get; set; }
        int NoStation { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Email { get; set; }
        string Phone { get; set; }
        int OriginalLanguage { get; set; }
        int ProfileLanguage { get; set; }
        int RedemptionAmount { get; set; }
        int DiscountAmount { get; set; }
        int NoItem { get; set; }
        int DiscountId { get; set; }
        int DiscountType { get; set; }
        int AvailableScreenWidth { get; set; }

        string Reward { get; set; }
        string RewardDetail { get; set; }
        string Item { get; set; }
        int CardType { get; set; }
        string Expiration { get; set; }
        string Coupon { get; set; }
        string PipeName { get; set; }
        int Cashback { get; set; }

        int TipAmount { get; set; }
        string ExtConfig { get; set; }
        int Operation { get; set; }
        int SurchargeFees { get; set; }
        /// <summary>
        /// The serial-line settings are all uint, while DeviceModel, CommunicationType and the
        /// config ports are int. Assigning a negative int to one of these needs an explicit cast.
        /// </summary>
        uint NoPort { get; set; }
        uint BaudRate { get; set; }
        uint ByteSize { get; set; }
        uint Parity { get; set; }
        uint StopBits { get; set; }
        uint FlowControl { get; set; }
        uint Timeout { get; set; }
        int CommunicationType { get; set; }
        string IpAddress { get; set; }
        int PrintOnPOS { get; set; }
        string LogPath { get; set; }
        string NoMerchant { get; set; }
        int NoCheckToReverse { get; set; }
        int NoStationToReverse { get; set; }
        string Footer1 { get; set; }
        string Footer2 { get; set; }
        string Footer3 { get; set; }
        string Footer4 { get; set; }
        /// <summary>
        /// TransactionTime is a DateTime struct, so it cannot be null; a caller with no time must
        /// still supply a value.
        /// </summary>
        DateTime TransactionTime { get; set; }
        string Authorization { get; set; }
        string NoDevice { get; set; }
        string Token { get; set; }
        string TokenData { get; set; }

        string CfgAddressA { get; set; }
        string CfgAddressB { get; set; }
        int CfgPortA { get; set; }
        int CfgPortB { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        int ManualEntry { get; set; }
        int PrintClerkId { get; set; }

        int AskForTip { get; set; }
        int AskForCashback { get; set; }
        int OriginalTransactionType { get; set; }
        int OriginalAmount { get; set; }

        /// <summary>
        /// ComDetail holds a SerialPort object next to the raw NoPort, BaudRate and related values.
        /// The same port can thus be described twice, and the interface does not tie the two
        /// together.
        /// </summary>
        SerialPort ComDetail { get; set; }
        TerminalTipEntry TipEntry { get; set; }
        int TotalBeforeTaxes { get; set; }
        int TotalAmount { get; set; }
        int IsGiftTransactionManagedByEft { get; set; }

        int LanvaliaLicence { get; set; }



        /* Paramètres de configuration des cartes cadeaux - Communication en HTTPS */
        int GC_Timeout { get; set; }
        /// <summary>
        /// Each service block pairs hosts with separate ports. GC has a primary and a second host,
        /// while LOY instead pairs Host1 with an AppHost.
        /// </summary>
        string GC_Host1 { get; set; }
        int GC_Port1 { get; set; }
        string GC_Host2 { get; set; }
        int GC_Port2 { get; set; }
        string GC_UserId { get; set; }
        string GC_UserPw { get; set; }
        string GC_Token { get; set; }
        string GC_Branch { get; set; }
        string GC_NoDevice { get; set; }
        string GC_ApiKey { get; set; }

        /* Paramètres de configuration pour la fidélité */
        int LOY_Timeout { get; set; }
        string LOY_Host1 { get; set; }
        int LOY_Port1 { get; set; }
        string LOY_AppHost { get; set; }
        int LOY_Port2 { get; set; }
        string LOY_UserId { get; set; }
        string LOY_UserPw { get; set; }
        string LOY_Branch { get; set; }
        string LOY_AppUser { get; set; }
        string LOY_AppPw { get; set; }
        string LOY_AppKey { get; set; }
        string LOY_AppFormat { get; set; }
        string LOY_NoDevice { get; set; }
        string LOY_Token { get; set; }
        /// <summary>
        /// LOY_Internal is the only long in the interface.
        /// </summary>
        long LOY_Internal { get; set; }
        int LOY_PtsEarned { get; set; }
        int LOY_PortionPromoPts { get; set; }
        int LOY_PtsEarnedDollars { get; set; }
        int LOY_RewardEarned { get; set; }
        int LOY_PtsTotal { get; set; }
        int LOY_PtsTotalDollars { get; set; }
        int LOY_PtsAvailable { get; set; }
        int LOY_PtsAvailableDollars { get; set; }
        int LOY_RewardAvailable { get; set; }
        int LOY_RewardProgress { get; set; }
        int LOY_RewardExpiry { get; set; }
        int LOY_RegistrationStatus { get; set; }
        int LOY_PrintRewardReceipt { get; set; }
        int LOY_PrintAccumulationReceipt { get; set; }
        int LOY_TenantID { get; set; }

        /** Heartland cashless Provider ID*/
        int LOY_CashlessID { get; set; }

        /** Heartland gift card client secret for security*/
        string LOY_ClientSecret { get; set; }


        /// <summary>
        /// The loyalty rewards, discounts and payments are string arrays, while the order items and
        /// discounts below are typed lists.
        /// </summary>
        string[] LOY_Rewards { get; set; }
        string[] LOY_Discounts { get; set; }
        string[] LOY_Payments { get; set; }
        /* Informations sur les items */
        List<Items> Items { get; set; }
        /* Informations sur les discounts */
        List<Discounts> Discounts { get; set; }
        /* Informations calculées */
        OrderDetails LOY_OrderDetails { get; set; }

        /* Paramètres de configuration de la license CPN (gift cards) */
        int CPN_Timeout { get; set; }
        string CPN_Host { get; set; }
        string CPN_Token { get; set; }
        int CPN_Licence { get; set; }
        int CPN_Secure { get; set; }

        /* Paramètres de configuration BIN check */
        int BIN_Timeout { get; set; }
        string BIN_Host { get; set; }
        string BIN_Token { get; set; }
        int BIN_Licence { get; set; }
        int BIN_Secure { get; set; }

        /* Paramètres de configuration sma xenial ( sma support ) */
        string TerminalId { get; set; }

        /// <summary>
        /// The INTERNAL_GC_Token pair stores a token together with its expiry time, so an
        /// implementation can tell when the stored token is out of date.
        /// </summary>
        string INTERNAL_GC_Token { get; set; }
        DateTime INTERNAL_GC_Token_Expiry { get; set; }
    }
}
