/*
 * Declares the shape of an EFT response: read-write properties for the result, amounts and
 * receipts, loyalty and gift-card data, plus a set of ToString methods. Each ToString method is a
 * separate formatter for one kind of operation, such as opening a port, a transaction, a report or
 * a loyalty step. A caller picks the one that matches the request it sent.
 */
using System.IO.Ports;

using System.Security.Cryptography;

using System.Xml.Serialization;

using Newtonsoft.Json;

namespace ZenmeTec
{
    // //////////////////////////////////
    // Interface EFT response           //
    // //////////////////////////////////
    public interface IVelbeTecResponse
    {
        /* Informations générales */
        int Acquirer { get; set; }
        int TransactionType { get; set; }
        uint NoPort { get; set; }
        /// <summary>
        /// Result is an int code and Message is free text; the interface gives no range for Result.
        /// </summary>
        int Result { get; set; }
        string Message { get; set; }
        int Amount { get; set; }
        int Tip { get; set; }
        int Amount2 { get; set; }
        int SurchargeFees { get; set; }
        int Total { get; set; }
        int VerifySignature { get; set; }

        /* Informations sur les reçus */
        string MerchantReceipt { get; set; }
        /// <summary>
        /// Merchant, customer and short customer receipts each have both a plain and a Tagged
        /// string property.
        /// </summary>
        string TaggedMerchantReceipt { get; set; }
        string CustomerReceipt { get; set; }
        string TaggedCustomerReceipt { get; set; }
        string ReportDetail { get; set; }
        string NoTransaction { get; set; }
        int CardBrand { get; set; }
        int DeviceModel { get; set; }
        int PrintReceipt { get; set; }
        string ReversalReceipt { get; set; }
        string CustomerShortReceipt { get; set; }
        string TaggedCustomerShortReceipt { get; set; }

        /* Informations de fidélisation */
        bool Timeout { get; set; }
        int PrintHeader { get; set; }
        int MemberId { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        /// <summary>
        /// NbPoints and PointsAdded are doubles while the Loy point fields below are ints, so the
        /// two sets are not interchangeable without conversion.
        /// </summary>
        double NbPoints { get; set; }
        double PointsAdded { get; set; }
        string RewardsList { get; set; }
        int NoBatch { get; set; }
        string ExpDate { get; set; }
        int LoyPtsTotal { get; set; }
        int LoyPtsBefore { get; set; }
        int LoyPtsEarned { get; set; }
        int LoyPtsRedeemed { get; set; }
        int LoyPtsTotalDollars { get; set; }
        int LoyPtsAvailable { get; set; }
        int LoyPtsAvailableDollars { get; set; }
        string LoyPtsLabel { get; set; }
        int LoyRedeemable { get; set; }
        string NoCard { get; set; }
        int ProfileLanguage { get; set; }
        string ProfilesList { get; set; }
        string ProgressList { get; set; }
        string DiscountsList { get; set; }

        /* Informations sur les cartes cadeaux et les coupons */
        int Code { get; set; }
        int CardType { get; set; }
        string Plu1 { get; set; }
        string Plu2 { get; set; }
        string Plu1Amount { get; set; }
        string Plu2Amount { get; set; }
        string Last4 { get; set; }
        string Photo { get; set; }
        /// <summary>
        /// CustomMessage is the only array property in this interface.
        /// </summary>
        string[] CustomMessage { get; set; }
        string TokenData { get; set; }

        string NameOnCard { get; set; }

        /* Information piste 2 interne */
        string Track2 { get; set; }
        
        /* Information Id Sma Xenial */
        string SmaTerminalId { get; set; }

        /* Méthodes */
        string ToStringOpenPort();
        string ToStringEftTransac();
        string ToStringReport();
        string ToStringManagement();
        string ToStringDuplicate();
        string ToStringBasic();
        string ToStringRedemptionTrans();
        string ToStringMemberInfo();
        string ToStringRewardsList();
        string ToStringAddPoints();
        string ToStringCardInfo();
        string ToStringNoTransaction();
        string ToStringNoTransactionAmount();
        string ToStringDiscountsInfo();
        string ToStringReturnConfig();
        string ToStringAccumulation();
        string ToStringNoCard();
        string ToStringNoCardWithReceipt();
        string ToStringCoupon();
        string ToStringCardTrack2();
        string ToStringSeeMyAppsInit();
    
    }
    
}
