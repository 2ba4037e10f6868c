/*
 * Names the transaction type codes as uppercase strings; most are EMV card operations with an EMV
 * prefix, and a few are plain commands such as PING, SUMMARY and CLOSEBATCH.
 */
namespace EFT_LORDATIX.Models
{
    public class TransactionTypes
    {

        public TransactionTypes()
        {

        }

        /// <summary>
        /// These are static fields, not constants, so they can be reassigned at run time and cannot
        /// serve as switch case labels.
        /// </summary>
        public static string SALE = "EMVSALE";
        public static string RETURN = "EMVRETURN";
        public static string VOIDSALE = "EMVVOIDSALE";
        public static string VOIDRETURN = "EMVVOIDRETURN";
        public static string VOIDFINALIZE = "EMVVOIDFINALIZE";
        public static string VOIDPREAUTH = "EMVVOIDPREAUTH";
        public static string PING = "PING";
        public static string SUMMARY = "SUMMARY";
        public static string SETTLEMENT = "SETTLEMENT";
        public static string PREAUTH = "EMVPREAUTH";
        public static string FINALIZE = "EMVFINALIZE";
        /// <summary>
        /// TIPADJUST is sent as EMVMODIFYTIPS, so the field name and the code differ.
        /// </summary>
        public static string TIPADJUST = "EMVMODIFYTIPS";
        public static string CLOSEBATCH = "CLOSEBATCH";
        public static string ADJUSTPREAUTH = "EMVADJUSTPREAUTH";
        public static string ADJUSTFINALIZE = "EMVADJUSTFINALIZE";
        public static string GETTOKEN = "GETTOKEN";

    }
}
