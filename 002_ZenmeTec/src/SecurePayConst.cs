/*
 * Holds two integer enums of numbered identifiers and a static class of string codes whose names
 * match card transaction operations. Each enum is split into runs by explicit values, mostly on
 * round hundreds such as 100, 400 and 500, and members without an explicit value take the previous
 * value plus one. The two enums share many member names but not always their numbers, so a value
 * from one enum cannot be cast to the other by name. The string constants are plain literals with
 * no link to either enum.
 */
namespace ZenmeTec
{
    /// <summary>
    /// Every run starts at an explicit value and counts up by one. Inserting a member inside a run
    /// shifts every later member of that run. Add new members at the end of a run or give them
    /// explicit values.
    /// </summary>
    public enum SPSI_Moneris
    {
        /// <summary>
        /// This run covers 1 through 9: ECR_TRANSACTION_AMOUNT is 1, ECR_TENDER_TYPE is 2, and
        /// ECR_DCC_REFUND is 9.
        /// </summary>
        ECR_TRANSACTION_AMOUNT = 0x1,
        ECR_TENDER_TYPE,
        ECR_CLERK_ID,
        ECR_INVOICE_NUMBER,
        ECR_AUTHORIZATION_NUMBER,
        ORIGINAL_ERNEX_REFERENCE_NUMBER,
        CLOSE_BATCH_OPTIONS,
        ECR_ASSISTED_UNIONPAY,
        ECR_DCC_REFUND,
        /// <summary>
        /// 0x64 is 100, so this run ends with TAX_AMOUNT_PST at 116, and values 10 through 99 stay
        /// unused.
        /// </summary>
        TRANSACTION_TYPE  = 0x64 ,
        TRANSACTION_STATUS,
        TRANSACTION_DATE,
        TRANSACTION_TIME,
        TRANSACTION_AMOUNT,
        TIP_AMOUNT,
        CASHBACK_AMOUNT,
        SURCHARGE_AMOUNT,
        TAX_AMOUNT_HST,
        TOTAL_AMOUNT,
        INVOICE_NUMBER,
        REFERENCE_NUMBER,
        TRANSACTION_SEQUENCE_NUMBER,
        PROMO_CODE,
        CLERK_ID,
        BENEFIT_AMOUNT,
        TAX_AMOUNT_PST,
        /// <summary>
        /// 0x12B is 299, which is one below the round 300. This places CUSTOMER_TENDER_TYPE at 300,
        /// and the run ends with PAID_BY_LOYALTY at 326.
        /// </summary>
        CUSTOMER_CARD_TRACK2_DATA = 0x12B,
        CUSTOMER_TENDER_TYPE,
        CUSTOMER_CARD_NAME,
        CUSTOMER_ACCOUNT_NUMBER,
        CUSTOMER_LANGUAGE,
        CUSTOMER_ACCOUNT_TYPE,
        CUSTOMER_CARD_ENTRY_MODE,
        EMV_AID,
        EMV_TVR_1ST_GENERATE,
        EMV_TVR_2ND_GENERATE,
        EMV_TSI_1ST_GENERATE,
        EMV_TSI_2ND_GENERATE,
        EMV_APPLICATION_LABEL,
        EMV_APPLICATION_PREFERRED_NAME,
        EMV_ARQC,
        EMV_FINAL_CRYPTOGRAM,
        CVM_INDICATOR,
        CARD_NOT_PRESENT,
        BALANCE_DUE,
        ERNEX_REFERENCE_NUMBER,
        VOUCHER_HEADER,
        VOUCHER_NUMBER,
        REDEEMED,
        PAID_BY_GIFT,
        BALANCE_PAID_WITH,
        BONUS_CODE,
        BONUS_CODE_DESCRIPTION,
        PAID_BY_LOYALTY,
        /// <summary>
        /// 0x190 is 400, so HOST_RESPONSE_ISO_CODE is 403, and 404 and 405 are skipped by the next
        /// explicit value.
        /// </summary>
        AUTHORIZATION_NUMBER  = 0x190 ,
        HOST_RESPONSE_CODE,
        HOST_RESPONSE_TEXT,
        HOST_RESPONSE_ISO_CODE,
        /// <summary>
        /// 0x196 is 406. In SPSI_TDBank the member of the same name is 409, so the two CARD_BALANCE
        /// values differ.
        /// </summary>
        CARD_BALANCE = 0x196,
        /// <summary>
        /// 0x19C is 412 and stands alone, since the next member is set explicitly to 414.
        /// </summary>
        LIFE_TIME_POINT = 0x19C,
        /// <summary>
        /// 0x19E is 414, so the run ends with TOTAL_PAID at 420.
        /// </summary>
        ORIGINAL_GIFT_NUMBER = 0x19E,
        EQUIVALENT_AMOUNT,
        VOUCHER_TYPE,
        VOUCHER_TEXT,
        POINT_EARNED,
        NEW_TOTAL,
        TOTAL_PAID,
        /// <summary>
        /// 0x1F4 is 500. This run holds 67 members, so it ends with
        /// ERNEX_CARD_CORRECTION_BALANCED_FLAG at 566.
        /// </summary>
        BATCH_NUMBER  = 0x1F4,
        BATCH_TOTAL_BALANCED_FLAG,
        BATCH_TOTAL_COUNT,
        BATCH_TOTAL_AMOUNT,
        BATCH_PURCHASE_COUNT,
        BATCH_PURCHASE_AMOUNT,
        BATCH_TOTAL_PURCHASE_BALANCED_FLAG,
        BATCH_REFUND_COUNT,
        BATCH_REFUND_AMOUNT,
        BATCH_TOTAL_REFUND_BALANCED_FLAG,
        BATCH_CORRECTION_COUNT,
        BATCH_CORRECTION_AMOUNT,
        BATCH_TOTAL_CORRECTION_BALANCED_FLAG,
        /// <summary>
        /// This implicit member falls at 513. The VISA, MC, DEBIT and AMEX runs below repeat these
        /// thirteen names in the same order at 1513, 2513, 3513 and 4513. Reordering either this
        /// block or those runs breaks that 1000-step match.
        /// </summary>
        PAYMENT_TYPE,
        PURCHASE_COUNT_PAYMENT_TYPE,
        PURCHASE_AMOUNT_PAYMENT_TYPE,
        PAYMENT_TYPE_PURCHASE_BALANCED_FLAG,
        REFUND_COUNT_PAYMENT_TYPE,
        REFUND_AMOUNT_PAYMENT_TYPE,
        PAYMENT_TYPE_REFUND_BALANCED_FLAG,
        CORRECTION_COUNT_PAYMENT_TYPE,
        CORRECTION_AMOUNT_PAYMENT_TYPE,
        PAYMENT_TYPE_CORRECTION_BALANCED_FLAG,
        TOTAL_COUNT_PAYMENT_TYPE,
        NET_TOTAL_PAYMENT_TYPE,
        PAYMENT_TYPE_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_NUMBER,
        ERNEX_BATCH_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_GRAND_TOTAL_COUNT,
        ERNEX_BATCH_GRAND_TOTAL_AMOUNT,
        GRAND_TOTAL_ERNEX_PURCHASE_COUNT,
        GRAND_TOTAL_ERNEX_PURCHASE_TOTAL,
        GRAND_TOTAL_ERNEX_PURCHASE_BENEFIT_TOTAL,
        GRAND_TOTAL_ERNEX_REFUND_COUNT,
        GRAND_TOTAL_ERNEX_REFUND_TOTAL,
        GRAND_TOTAL_ERNEX_REFUND_BENEFIT_TOTAL,
        GRAND_TOTAL_ERNEX_REDEMPTION_COUNT,
        GRAND_TOTAL_ERNEX_REDEMPTION_TOTAL,
        GRAND_TOTAL_ERNEX_REDEMPTION_BENEFIT_TOTAL,
        GRAND_TOTAL_ERNEX_ACTIVATION_COUNT,
        GRAND_TOTAL_ERNEX_ACTIVATION_TOTAL,
        GRAND_TOTAL_ERNEX_CORRECTION_COUNT,
        GRAND_TOTAL_ERNEX_CORRECTION_TOTAL,
        ERNEX_CARD_NAME,
        ERNEX_CARD_PURCHASE_COUNT,
        ERNEX_CARD_PURCHASE_TOTAL,
        ERNEX_CARD_PURCHASE_BENEFIT_TOTAL,
        ERNEX_CARD_REFUND_COUNT,
        ERNEX_CARD_REFUND_TOTAL,
        ERNEX_CARD_REFUND_BENEFIT_TOTAL,
        ERNEX_CARD_REDEMPTION_COUNT,
        ERNEX_CARD_REDEMPTION_TOTAL,
        ERNEX_CARD_REDEMPTION_BENEFIT_TOTAL,
        ERNEX_CARD_ACTIVATION_COUNT,
        ERNEX_CARD_ACTIVATION_TOTAL,
        ERNEX_CARD_CORRECTION_COUNT,
        ERNEX_CARD_CORRECTION_TOTAL,
        ERNEX_BATCH_PURCHASE_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_REFUND_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_REDEMPTION_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_ACTIVATION_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_BATCH_CORRECTION_GRAND_TOTAL_BALANCED_FLAG,
        ERNEX_CARD_PURCHASE_BALANCED_FLAG,
        ERNEX_CARD_REFUND_BALANCED_FLAG,
        ERNEX_CARD_REDEMPTION_BALANCED_FLAG,
        ERNEX_CARD_ACTIVATION_BALANCED_FLAG,
        ERNEX_CARD_CORRECTION_BALANCED_FLAG,
        /// <summary>
        /// 0x258 is 600, so TERMINAL_NAME is 606.
        /// </summary>
        TRAINING_INDICATOR  = 0x258 ,
        TERMINAL_ID,
        MERCHANT_NAME,
        MERCHANT_ADDRESS1,
        MERCHANT_ADDRESS2,
        ERNEX_TERMINAL_ID,
        TERMINAL_NAME,
        /// <summary>
        /// 0x2BC is 700. The 35 members of this run end with MANUAL_ENTRY_PASSWORD at 734.
        /// </summary>
        ENGLISH_TRAILER1  = 0x2BC ,
        ENGLISH_TRAILER2,
        ENGLISH_TRAILER3,
        ENGLISH_TRAILER4,
        FRENCH_TRAILER1,
        FRENCH_TRAILER2,
        FRENCH_TRAILER3,
        FRENCH_TRAILER4,
        RETENTION_STATEMENT1,
        RETENTION_STATEMENT2,
        RETENTION_STATEMENT3,
        BLANK_TIP_LINE_INDICATOR,
        RECEIPT_NUMBER,
        PRINT_SIGNATURE_LINE,
        TAX_REGISTRATION_NUMBER1,
        TAX_LABEL,
        TAX_REGISTRATION_NUMBER2,
        DEVICE_TYPE_INDICATOR,
        DCC_LOOKUP_RATE,
        DCC_RATE_MARKUP,
        DCC_MARKUP_SIGN,
        CURRENCY_CODE,
        DCC_AMOUNT,
        DCC_OPTIN_FLAG,
        AGREEMENT1,
        AGREEMENT2,
        AGREEMENT3,
        AGREEMENT4,
        DCC_AGREEMENT_VISA1,
        DCC_AGREEMENT_VISA2,
        DCC_AGREEMENT_VISA3,
        DCC_AGREEMENT_VISA4,
        DCC_AGREEMENT_VISA5,
        DCC_AGREEMENT_VISA6,
        MANUAL_ENTRY_PASSWORD,
        /// <summary>
        /// 0x384 is 900 and stands alone before the next explicit value.
        /// </summary>
        TRANSACTION_RECORD  = 0x384 ,
        /// <summary>
        /// 0x398 is 920, so RAW_PRINT_DATA_TEXT is 921.
        /// </summary>
        RAW_PRINT_DATA_SIZE  = 0x398 ,
        RAW_PRINT_DATA_TEXT,
        /// <summary>
        /// 0x3E9 is 1001, not the round 1000.
        /// </summary>
        PARTIAL_AMOUNT  = 0x3E9 ,
        /// <summary>
        /// 0x5E9 is 1513, exactly 1000 above PAYMENT_TYPE. The thirteen members of this run end at
        /// 1525.
        /// </summary>
        VISA_PAYMENT_TYPE  = 0x5E9 ,
        VISA_PURCHASE_COUNT_PAYMENT_TYPE,
        VISA_PURCHASE_AMOUNT_PAYMENT_TYPE,
        VISA_PAYMENT_TYPE_PURCHASE_BALANCED_FLAG,
        VISA_REFUND_COUNT_PAYMENT_TYPE,
        VISA_REFUND_AMOUNT_PAYMENT_TYPE,
        VISA_PAYMENT_TYPE_REFUND_BALANCED_FLAG,
        VISA_CORRECTION_COUNT_PAYMENT_TYPE,
        VISA_CORRECTION_AMOUNT_PAYMENT_TYPE,
        VISA_PAYMENT_TYPE_CORRECTION_BALANCED_FLAG,
        VISA_TOTAL_COUNT_PAYMENT_TYPE,
        VISA_NET_TOTAL_PAYMENT_TYPE,
        VISA_PAYMENT_TYPE_TOTAL_BALANCED_FLAG,
        /// <summary>
        /// 0x9D1 is 2513, which is PAYMENT_TYPE plus 2000. The thirteen members of this run end at
        /// 2525.
        /// </summary>
        MC_PAYMENT_TYPE  = 0x9D1 ,
        MC_PURCHASE_COUNT_PAYMENT_TYPE,
        MC_PURCHASE_AMOUNT_PAYMENT_TYPE,
        MC_PAYMENT_TYPE_PURCHASE_BALANCED_FLAG,
        MC_REFUND_COUNT_PAYMENT_TYPE,
        MC_REFUND_AMOUNT_PAYMENT_TYPE,
        MC_PAYMENT_TYPE_REFUND_BALANCED_FLAG,
        MC_CORRECTION_COUNT_PAYMENT_TYPE,
        MC_CORRECTION_AMOUNT_PAYMENT_TYPE,
        MC_PAYMENT_TYPE_CORRECTION_BALANCED_FLAG,
        MC_TOTAL_COUNT_PAYMENT_TYPE,
        MC_NET_TOTAL_PAYMENT_TYPE,
        MC_PAYMENT_TYPE_TOTAL_BALANCED_FLAG,
        /// <summary>
        /// 0xDB9 is 3513, which is PAYMENT_TYPE plus 3000.
        /// </summary>
        DEBIT_PAYMENT_TYPE  = 0xDB9 ,
        DEBIT_PURCHASE_COUNT_PAYMENT_TYPE,
        DEBIT_PURCHASE_AMOUNT_PAYMENT_TYPE,
        DEBIT_PAYMENT_TYPE_PURCHASE_BALANCED_FLAG,
        DEBIT_REFUND_COUNT_PAYMENT_TYPE,
        DEBIT_REFUND_AMOUNT_PAYMENT_TYPE,
        DEBIT_PAYMENT_TYPE_REFUND_BALANCED_FLAG,
        DEBIT_CORRECTION_COUNT_PAYMENT_TYPE,
        DEBIT_CORRECTION_AMOUNT_PAYMENT_TYPE,
        DEBIT_PAYMENT_TYPE_CORRECTION_BALANCED_FLAG,
        DEBIT_TOTAL_COUNT_PAYMENT_TYPE,
        DEBIT_NET_TOTAL_PAYMENT_TYPE,
        DEBIT_PAYMENT_TYPE_TOTAL_BALANCED_FLAG,
        /// <summary>
        /// 0x11A1 is 4513, which is PAYMENT_TYPE plus 4000. The run ends with
        /// AMEX_PAYMENT_TYPE_TOTAL_BALANCED_FLAG at 4525.
        /// </summary>
        AMEX_PAYMENT_TYPE  = 0x11A1 ,
        AMEX_PURCHASE_COUNT_PAYMENT_TYPE,
        AMEX_PURCHASE_AMOUNT_PAYMENT_TYPE,
        AMEX_PAYMENT_TYPE_PURCHASE_BALANCED_FLAG,
        AMEX_REFUND_COUNT_PAYMENT_TYPE,
        AMEX_REFUND_AMOUNT_PAYMENT_TYPE,
        AMEX_PAYMENT_TYPE_REFUND_BALANCED_FLAG,
        AMEX_CORRECTION_COUNT_PAYMENT_TYPE,
        AMEX_CORRECTION_AMOUNT_PAYMENT_TYPE,
        AMEX_PAYMENT_TYPE_CORRECTION_BALANCED_FLAG,
        AMEX_TOTAL_COUNT_PAYMENT_TYPE,
        AMEX_NET_TOTAL_PAYMENT_TYPE,
        AMEX_PAYMENT_TYPE_TOTAL_BALANCED_FLAG,
        /// <summary>
        /// 0x270F is 9999, the largest value in this enum.
        /// </summary>
        CONDITION_CODE  = 0x270F ,
    }

    /// <summary>
    /// Follows the same hundred-based layout as SPSI_Moneris, but some runs have different lengths
    /// and gaps. Matching names must not be assumed to carry matching numbers. C# accepts two
    /// members with the same value without warning. If a run grows past the next explicit value,
    /// the collision passes silently.
    /// </summary>
    public enum SPSI_TDBank
    {
        /// <summary>
        /// This run covers 1 through 5, ending with ECR_AUTH_CODE.
        /// </summary>
        ECR_TRANSACTION_AMOUNT = 0x1,
        ECR_TENDER_TYPE,
        ECR_CLERK_ID,
        ECR_INVOICE_NUMBER,
        ECR_AUTH_CODE,
        /// <summary>
        /// 0xA is 10, so this run covers 10 through 13, ending with ECR_TRAN_TYPE_CLASS.
        /// </summary>
        ECR_CUSTOMER_REFERENCE_NUMBER  = 0xA ,
        ECR_REFERENCE_NUMBER,
        ECR_PAN_LAST_4,
        ECR_TRAN_TYPE_CLASS,
        /// <summary>
        /// 0x32 is 50, so ECR_PARAMETER_TYPE is 51.
        /// </summary>
        ECR_RERPINT_TYPE  = 0x32 ,
        ECR_PARAMETER_TYPE,
        /// <summary>
        /// 0x64 is 100. This run ends with TICKET_NUMBER at 115.
        /// </summary>
        TRANSACTION_TYPE  = 0x64 ,
        TRANSACTION_STATUS,
        TRANSACTION_DATE,
        TRANSACTION_TIME,
        TRANSACTION_AMOUNT,
        TIP_AMOUNT,
        CASHBACK_AMOUNT,
        SURCHARGE_AMOUNT,
        TAX_AMOUNT,
        TOTAL_AMOUNT,
        INVOICE_NUMBER,
        PURCHASE_ORDER_NUMBER,
        REFERENCE_NUMBER,
        TRANSACTION_SEQUENCE_NUMBER,
        TABLE_NUMBER,
        TICKET_NUMBER,
        /// <summary>
        /// 0x75 is 117, which leaves 116 unused after TICKET_NUMBER. The run continues to
        /// ORIGINAL_TOTAL_AMOUNT at 132.
        /// </summary>
        SHIP_TO_POSTAL  = 0x75 ,
        CLERK_ID,
        CLERK_NAME,
        NUMBER_OF_CARDS,
        DCC_OPTIN_FLAG,
        DCC_CONVERSION_RATE,
        DCC_CURRENCY_ALPHA_CODE,
        DCC_AMOUNT,
        DCC_TIP_AMOUNT,
        DCC_TOTAL_AMOUNT,
        ORIGINAL_TRANSACTION_AMOUNT,
        ORIGINAL_TIP_AMOUNT,
        ORIGINAL_CASHBACK_AMOUNT,
        ORIGINAL_SURCHARGE_AMOUNT,
        ORIGINAL_TAX_AMOUNT,
        ORIGINAL_TOTAL_AMOUNT,
        /// <summary>
        /// 0x86 is 134, which leaves 133 unused. AUTHORIZED_USER_ID ends this run at 137.
        /// </summary>
        ORIGINAL_TRANSACTION_TYPE  = 0x86 ,
        NUMBER_OF_CUSTOMERS,
        AUTHORIZED_USER_TYPE,
        AUTHORIZED_USER_ID,
        /// <summary>
        /// This value is written in decimal, unlike its neighbours. The twenty members from here
        /// end with EMV_AAC at 319, below the next anchor at 400.
        /// </summary>
        CUSTOMER_CARD_TYPE  = 300,
        CUSTOMER_CARD_DESCRIPTION,
        CUSTOMER_ACCOUNT_NUMBER,
        CUSTOMER_LANGUAGE,
        CUSTOMER_NAME,
        CUSTOMER_ACCOUNT_TYPE,
        CUSTOMER_CARD_ENTRY_MODE,
        CUSTOMER_NUMBER,
        EMV_AID,
        EMV_TVR,
        EMV_TSI,
        EMV_APPLICATION_LABEL,
        CVM_RESULT,
        CARD_NOT_PRESENT,
        AMOUNT_DUE_PAYMENT_TYPE,
        CUSTOMER_REFERENCE_NUMBER,
        EMV_TC,
        EMV_TCD,
        EMV_TTQ,
        EMV_AAC,
        /// <summary>
        /// 0x190 is 400. The run continues through CARD_BALANCE at 409.
        /// </summary>
        AUTHORIZATION_NUMBER  = 0x190 ,
        HOST_RESPONSE_CODE,
        HOST_RESPONSE_TEXT,
        HOST_RESPONSE_ISO_CODE,
        RETRIEVAL_REFERENCE_NUMBER,
        AMOUNT_DUE,
        TRACE_NUMBER,
        AVS_RESULT,
        CVV_RESULT,
        CARD_BALANCE,
        /// <summary>
        /// 0x19B is 411, which leaves 410 unused. HOST_TRANSACTION_REFERENCE_NUMBER is 412.
        /// </summary>
        CASH_OUT_AMOUNT  = 0x19B ,
        HOST_TRANSACTION_REFERENCE_NUMBER,
        /// <summary>
        /// 0x1F4 is 500. This run holds 41 members and ends with BATCH_RETURN_TIP_AMOUNT at 540,
        /// ten below HOST_NAME.
        /// </summary>
        BATCH_NUMBER  = 0x1F4 ,
        BATCH_TOTAL_BALANCE_FLAG,
        BATCH_TOTAL_AMOUNT,
        BATCH_TOTAL_COUNT,
        BATCH_SALE_AMOUNT,
        BATCH_SALE_COUNT,
        BATCH_REFUND_AMOUNT,
        BATCH_REFUND_COUNT,
        BATCH_VOID_AMOUNT,
        BATCH_VOID_COUNT,
        BATCH_TIP_AMOUNT,
        BATCH_VOID_TIP_AMOUNT,
        BATCH_CASHBACK_AMOUNT,
        BATCH_VOID_CASHBACK_AMOUNT,
        BATCH_SURCHARGE_AMOUNT,
        BATCH_VOID_SURCHARGE_AMOUNT,
        BATCH_TAX_AMOUNT,
        BATCH_VOID_TAX_AMOUNT,
        BATCH_GIFT_AMOUNT,
        BATCH_GIFT_COUNT,
        BATCH_GIFT_ACTIVATION_AMOUNT,
        BATCH_GIFT_ACTIVATION_COUNT,
        BATCH_GIFT_REDEMPTION_AMOUNT,
        BATCH_GIFT_REDEMPTION_COUNT,
        BATCH_GIFT_REFUND_AMOUNT,
        BATCH_GIFT_REFUND_COUNT,
        BATCH_GIFT_RELOAD_AMOUNT,
        BATCH_GIFT_RELOAD_COUNT,
        BATCH_GIFT_ZERO_CARD_AMOUNT,
        BATCH_GIFT_ZERO_CARD_COUNT,
        SALE_NETWORK_FEE_AMOUNT,
        VOID_NETWORK_FEE_AMOUNT,
        GIFT_ADD_TIP_AMOUNT,
        GIFT_ADD_TIP_COUNT,
        GIFT_DEACTIVATION_AMOUNT,
        GIFT_DEACTIVATION_COUNT,
        GIFT_REACTIVATION_AMOUNT,
        GIFT_REACTIVATION_COUNT,
        NET_TIP_AMOUNT,
        NET_CASHBACK_AMOUNT,
        BATCH_RETURN_TIP_AMOUNT,
        /// <summary>
        /// 0x226 is 550 and stands alone.
        /// </summary>
        HOST_NAME  = 0x226 ,
        /// <summary>
        /// 0x258 is 600, so MERCH_CURRENCY_ALPHA_CODE is 603.
        /// </summary>
        DEMO_INDICATOR  = 0x258 ,
        TERMINAL_ID,
        MERCH_ID,
        MERCH_CURRENCY_ALPHA_CODE,
        /// <summary>
        /// 0x2BC is 700. The 34 members of this run end with RECEIPT_TRANSACTION_STATUS_TEXT at
        /// 733.
        /// </summary>
        RECEIPT_HEADER1  = 0x2BC ,
        RECEIPT_HEADER2,
        RECEIPT_HEADER3,
        RECEIPT_HEADER4,
        RECEIPT_HEADER5,
        RECEIPT_HEADER6,
        RECEIPT_HEADER7,
        RECEIPT_FOOTER1,
        RECEIPT_FOOTER2,
        RECEIPT_FOOTER3,
        RECEIPT_FOOTER4,
        RECEIPT_FOOTER5,
        RECEIPT_FOOTER6,
        RECEIPT_FOOTER7,
        ENDORSEMENT_LINE1,
        ENDORSEMENT_LINE2,
        ENDORSEMENT_LINE3,
        ENDORSEMENT_LINE4,
        ENDORSEMENT_LINE5,
        ENDORSEMENT_LINE6,
        CUSTOMER_ENDORSEMENT_LINE1,
        CUSTOMER_ENDORSEMENT_LINE2,
        CUSTOMER_ENDORSEMENT_LINE3,
        CUSTOMER_ENDORSEMENT_LINE4,
        CUSTOMER_ENDORSEMENT_LINE5,
        CUSTOMER_ENDORSEMENT_LINE6,
        BLANK_TIP_LINE_INDICATOR,
        TIP_ASSIST_LINE,
        TAX_REGISTRATION_NUMBER,
        TAX_LABEL,
        EMV_RESP_CODE,
        AUTH_CODES_HISTORY,
        INSTITUTION_IDENTIFICATION_NUMBER,
        RECEIPT_TRANSACTION_STATUS_TEXT,
        /// <summary>
        /// 0x320 is 800. This run holds 65 members and ends with TERMRISKMNGMT at 864. Thirty-five
        /// more members would reach 900 and collide with TRANSACTION_RECORD.
        /// </summary>
        TERMINAL_CAPABILITIES  = 0x320 ,
        ADDITIONAL_CAPABILITIES,
        COUNTRY_CODE,
        TERMINAL_TYPE,
        TRANS_CURRENCY_CODE,
        TRANS_CURRENCY_EXPONENT,
        ACQUIRER_ID,
        MERCHANT_CAT_CODE,
        MERCH_IDENTIFIER,
        TRANS_REF_CURRENCY_CODE,
        TRANS_REF_CURRENCY_EXPONENT,
        REF_CURRENCY_CONVERSION,
        SCHEME,
        AID,
        APP_NAME,
        APP_VERSION,
        PARTIAL_NAME_SELECT,
        ENABLE_AUTO_SELECT,
        FALLBACK_INDICATOR,
        FLOOR_LIMIT,
        THRESHOLD_VAL_RDM_SELECT,
        TAC_DEFAULT,
        TAC_DENIAL,
        TAC_ONLINE,
        MAX_TARGET_PERCENT,
        TARGET_PERCENT,
        DDOL,
        TDOL,
        EVTRNCAT,
        OPTION,
        TRNLMT,
        CVMLMT,
        TTQ,
        MAGAVN,
        EMVAVN,
        TCPCVM,
        TCPNOCVM,
        MTI,
        UDOL,
        MSTRIPE,
        EMVAVN2,
        TTI,
        TOS,
        RRL,
        RID,
        KEY_INDEX,
        KEY_MODULUS,
        KEY_EXPONENT,
        EMV_KEY_DATE,
        INPUTCAP,
        SECURECAP,
        CVMCAPEMVCVM,
        CVMCAPEMVNOCVM,
        CVMCAPMAGCVM,
        CMVCAPMAGNOCVM,
        TRNLMTCARD,
        TRNLMTMOBILE,
        KERNELCONFIG,
        MAGAVNSINGLE,
        TORNTNXLIFE,
        TORNTNXMAX,
        EMVAVN3,
        UNPREDICTNR,
        TNXCAP,
        TERMRISKMNGMT,
        /// <summary>
        /// 0x384 is 900, the same number as TRANSACTION_RECORD in SPSI_Moneris.
        /// </summary>
        TRANSACTION_RECORD  = 0x384 ,
        RAW_PRINT_DATA_SIZE  = 0x398 ,
        RAW_PRINT_DATA_TEXT,
        /// <summary>
        /// 0x3A2 is 930. The eleven members from here end with CASH_DRAWER_CAPABALITY at 940.
        /// </summary>
        EMV_DATA_TAG  = 0x3A2 ,
        EMV_DATA_VALUE,
        REPORT_TAG_LABEL,
        REPORT_TAG_VALUE,
        ERROR_RESULT_CODE,
        ERROR_MESSAGE,
        ACTIVITY_EVENT,
        ACTIVITY_DATA_AFFECTED,
        TOTAL_NUMBER_OF_RECORDS,
        CASH_DRAWER_STATUS,
        CASH_DRAWER_CAPABALITY,
    }
    /// <summary>
    /// The values are compile-time string literals, so they are copied into any code that uses
    /// them. Changing one here takes effect only after that code is rebuilt.
    /// </summary>
    public static class SecurePayConst
    {
        
        //        신용카드 거래                    
        public const string SALE = "EMVSALE";
        /// <summary>
        /// Each void code is the matching operation code with VOID inserted after the EMV prefix.
        /// For example, EMVSALE becomes EMVVOIDSALE.
        /// </summary>
        public const string VOID_SALE = "EMVVOIDSALE";
        public const string RETURN = "EMVRETURN";
        public const string VOID_RETURN = "EMVVOIDRETURN";
        public const string PREAUTH = "EMVPREAUTH";
        public const string VOID_PREAUTH = "EMVVOIDPREAUTH";        
        public const string FINALIZE = "EMVFINALIZE";
        public const string VOID_FINALIZE = "EMVVOIDFINALIZE";
        public const string MODIFY_TIPS = "EMVMODIFYTIPS";
        /// <summary>
        /// CLOSE_BATCH and PING carry no EMV prefix, unlike the transaction codes above.
        /// </summary>
        public const string CLOSE_BATCH = "CLOSEBATCH";
        public const string PING = "PING";
        /// <summary>
        /// These two values are lowercase, unlike the uppercase operation codes. A comparison that
        /// respects case will not match YES or Yes.
        /// </summary>
        public const string YES = "yes";
        public const string NO = "no";

        /// <summary>
        /// These adjustment codes follow the same EMV-prefixed pattern as the operation codes
        /// above.
        /// </summary>
        public const string ADJUST_PREAUTH = "EMVADJUSTPREAUTH";
        public const string ADJUST_FINALIZE = "EMVADJUSTFINALIZE";
    }
}
