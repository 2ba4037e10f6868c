/*
 * Holds fixed values for requests and responses: output size limits, literal strings for flags and
 * languages, pairs of API version and program code, and three-letter transaction codes grouped by
 * program. Every member is a public const, so C# copies its value into each assembly that reads it
 * at compile time. A change here reaches those assemblies only after they are rebuilt.
 */
using System;

namespace ZenmeTec
{
    public static class DataCandyConst
    {
        #region Format and Size

        public const int DC_CURRENT_PROGRESS = 16;             // Blank space between the margin and text line
        /// <summary>
        /// The line cap and the character cap are separate numbers. For example, 870 lines
        /// averaging 40 characters come to 34,800, so text with longer lines reaches the 35,000
        /// character cap first.
        /// </summary>
        public const int DC_MAX_LINES = 870;                   // Max lines output in processsing rewards
        public const int DC_MAX_LENGTH_REWARDS = 35000;        // Max length output in processsing rewards

        #endregion 

        #region String Values

        // Special values for request
        /// <summary>
        /// Indicate this a merchandise refund
        /// </summary>
        public const string DC_REFUND_LETTER = "R";
        /// <summary>
        /// Two-letter lowercase language codes. C# string equality with == is ordinal and
        /// case-sensitive, so EN would not equal DC_ENGLISH.
        /// </summary>
        public const string DC_ENGLISH = "en";
        public const string DC_FRENCH = "fr";
        /// <summary>
        /// Booleans have two separate spellings here, yes/no and true/false, and the strings are
        /// not interchangeable when compared.
        /// </summary>
        public const string DC_YES = "yes";
        public const string DC_NO = "no";
        public const string DC_TRUE = "true";
        public const string DC_FALSE = "false";

        // Special values for request and response
        public const string DC_SKUSUM = "SkuSum";
        /// <summary>
        /// These three start with a capital letter, unlike percent, amount and code below, so their
        /// exact casing matters wherever they are compared with ==.
        /// </summary>
        public const string DC_SPENDING = "Spending";
        public const string DC_VISIT = "Visit";
        public const string DC_PERCENT = "percent";
        public const string DC_AMOUNT = "amount";
        public const string DC_CODE = "code";

        // Request / Response Format
        public const string DC_REQUEST_RESPONSE_FORMAT_JSON = "json";
        public const string DC_REQUEST_RESPONSE_FORMAT_XML = "xml";

        // Enable/Disable Reward Progress
        public const string DC_RETURN_REWARD_PROGRESS_YES = "1";
        public const string DC_RETURN_REWARD_PROGRESS_NO = "0";

        #endregion
        
        #region Versions

        /// <summary>
        /// Each version string is paired with the program code on the next line. The loyalty and
        /// prepaid versions hold equal values but are separate constants, so one can change without
        /// the other.
        /// </summary>
        public const string DC_SYSTEM_VER = "2016-11-01";     // System
        public const string DC_SYSTEM_PRG = "sys";

        public const string DC_LOYALTY_VER = "2010-01-06";     // Loyalty & Loyalty Plus
        public const string DC_LOYALTY_PRG = "loy";

        public const string DC_PREPAID_VER = "2010-01-06";     // Prepaid
        public const string DC_PREPAID_PRG = "ppd";

        #endregion

        #region Transaction Type

        // Transaction Code System
        public const string DC_ASSOCIATE_PROFILE_TRX = "apf";
        /// <summary>
        /// Every transaction code in this region is three lowercase letters. All twenty values
        /// differ across the four groups, so a code alone identifies the transaction type.
        /// </summary>
        public const string DC_CREATE_PROFILE_TRX = "cpf";
        public const string DC_PROFILE_INFO_TRX = "pfi";
        public const string DC_MERCHANT_INFO_TRX = "mer";

        // Transaction Code ANY
        public const string DC_CARD_INFO_TRX = "cdi";
        public const string DC_REWARD_DETAIL_INFO_TRX = "rdi";

        // Trasaction Code Loyalty Plus
        public const string DC_ACCUMULATION_TRX = "acc";
        public const string DC_ITEM_CANCEL_TRX = "icl";
        public const string DC_BALANCE_TRX = "bal";
        public const string DC_COMPLETE_CANCEL_TRX = "ccl";
        public const string DC_REWARD_REDEMPTION_TRX = "rrd";
        public const string DC_REDEMPTION_TRX = "red";
        public const string DC_COMMIT_TRX = "cmt";
        public const string DC_DISCOUNT_PROMOTIONS_AVAILABLE_TRX = "pra";

        // Trasaction Code Prepaid
        public const string DC_EMPTY_A_CARD_TRX = "emp";
        public const string DC_ACTIVATION_TRX = "act";
        public const string DC_INCREMENT_TRX = "inc";
        public const string DC_CREDIT_NOTE_ACTIVATION_TRX = "cna";
        public const string DC_CREDIT_NOTE_INCREMENT_TRX = "cni";
        public const string DC_PARTIAL_CANCEL_TRX = "pcl";
        
        #endregion
    }
}
