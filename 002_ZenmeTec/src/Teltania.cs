using System;
using ZenmeTec;
using System.Runtime.CompilerServices;
using System.IO.Ports;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ZenmeTec
{
    /// <summary>
    /// Field identifiers for the Elavon terminal. Most members take their number implicitly from
    /// the one before, so inserting or removing a member shifts every later value in its block.
    /// Keep the explicit anchors (1, 10, 50, 100, 300, 400, 500, 550, 600, 700, 800, 900, 920, 930,
    /// 934, 939) where they are.
    /// </summary>
    public enum SPSI_Elavon
    {
        /// <summary>
        /// The input identifiers run 1 to 4, then restart at 10, so 5 to 9 are not assigned.
        /// </summary>
        ECR_TRANSACTION_AMOUNT = 1,    /***    INPUT            ***/
        ECR_TENDER_TYPE,           //not used
        ECR_CLERK_ID,              //not used
        ECR_INVOICE_NUMBER,        //not used
        ECR_AUTH_CODE,             //not used
        ECR_CUSTOMER_REFERENCE_NUMBER = 10, //not used
        ECR_REFERENCE_NUMBER,      //not used
        ECR_PAN_LAST_4,            //not used
        ECR_TRAN_TYPE_CLASS,       //not used

        /// <summary>
        /// These two are pinned to 50 and 51 and do not follow on from the input block.
        /// </summary>
        ECR_RERPINT_TYPE = 50,     /***    OUTPUT             ***/
        ECR_PARAMETER_TYPE = 51,

        /// <summary>
        /// This block runs implicitly from 100. VOUCHER_NUMBER is 116, SHIP_TO_POSTAL 117,
        /// NUMBER_OF_CARDS 120, DCC_OPTIN_FLAG 121, ORIGINAL_TRANSACTION_TYPE 134 and
        /// NUMBER_OF_CUSTOMERS 135. SPSI_GlobalPayments pins 117, 121 and 134 to these same
        /// numbers, so any member added here before them breaks the match.
        /// </summary>
        TRANSACTION_TYPE = 100,	    //see below.
        TRANSACTION_STATUS,	        //see below.
        TRANSACTION_DATE,			//yymmdd
        TRANSACTION_TIME,			//hhmmss
        /// <summary>
        /// The amount format allows up to 12 integer digits and exactly 2 decimals, for example
        /// 000000001234.56.
        /// </summary>
        TRANSACTION_AMOUNT,			//NNNNNNNNNNNN.NN
        TIP_AMOUNT,					//NNNNNNNNNNNN.NN
        CASHBACK_AMOUNT,			//NNNNNNNNNNNN.NN
        SURCHARGE_AMOUNT,			//NNNNNNNNNNNN.NN
        TAX_AMOUNT,					//NNNNNNNNNNNN.NN
        TOTAL_AMOUNT,				//NNNNNNNNNNNN.NN
        INVOICE_NUMBER,             //A{10}
        PURCHASE_ORDER_NUMBER,      //N{20}
        REFERENCE_NUMBER,	        //A{10}
        TRANSACTION_SEQUENCE_NUMBER,//A{10}
        TABLE_NUMBER,	            //A{10}
        TICKET_NUMBER,	            //A{10}
        VOUCHER_NUMBER,
        SHIP_TO_POSTAL,	            //A{16}
        CLERK_ID,		            //A{10}
        CLERK_NAME,	                //A{16}
        NUMBER_OF_CARDS,	        //A{2}
        DCC_OPTIN_FLAG,	            //Y or N
        /// <summary>
        /// Six digits read as 4 integer and 2 decimal digits, so a rate of 1.25 is sent as 000125.
        /// </summary>
        DCC_CONVERSION_RATE,        //N{6} - Numeric (4 digits + 2 decimals)
        DCC_CURRENCY_ALPHA_CODE,    //A{3}
        DCC_AMOUNT,                 //NNNNNNNNNNNN.NN
        DCC_TIP_AMOUNT,             //NNNNNNNNNNNN.NN
        DCC_TOTAL_AMOUNT,           //NNNNNNNNNNNN.NN
        ORIGINAL_TRANSACTION_AMOUNT,//NNNNNNNNNNNN.NN
        ORIGINAL_TIP_AMOUNT,        //NNNNNNNNNNNN.NN
        ORIGINAL_CASHBACK_AMOUNT,   //NNNNNNNNNNNN.NN
        ORIGINAL_SURCHARGE_AMOUNT,  //NNNNNNNNNNNN.NN
        ORIGINAL_TAX_AMOUNT,        //NNNNNNNNNNNN.NN
        ORIGINAL_TOTAL_AMOUNT,      //NNNNNNNNNNNN.NN
        GIFT_CARD_REFERENCE_NUMBER, //A20	
        ORIGINAL_TRANSACTION_TYPE,	//A20	
        NUMBER_OF_CUSTOMERS,	    //2

        /// <summary>
        /// This block runs implicitly from 300 to 316, where EMV_TC is 316.
        /// </summary>
        CUSTOMER_CARD_TYPE = 300,   //see below
        CUSTOMER_CARD_DESCRIPTION,	//A{0-10}
        CUSTOMER_ACCOUNT_NUMBER,	//A{22}
        CUSTOMER_LANGUAGE,	        //A{2} - EN, ES, FR, etc
        CUSTOMER_NAME,	            //A{40}
        CUSTOMER_ACCOUNT_TYPE,	    //A{10} - SAVINGS, CHECKING, etc
        CUSTOMER_CARD_ENTRY_MODE,  	//see below
        CUSTOMER_NUMBER,            //A{10}
        EMV_AID,                    //HHHHHHHHHH
        EMV_TVR,                    //HHHHHHHHHH
        EMV_TSI,                    //HHHH
        EMV_APPLICATION_LABEL,      //A{16}
        CVM_RESULT,                 //C - CVM, N - No CVM
        CARD_NOT_PRESENT,           //Y or N
        AMOUNT_DUE_PAYMENT_TYPE,    //A - Amount Due PML, O - Other Cards, E - Shared Entry
        CUSTOMER_REFERENCE_NUMBER,
        EMV_TC,                     //HHHHHHHHHH

        /// <summary>
        /// This block runs implicitly from 400 to 412. CARD_BALANCE is 409, EBT_FOOD_BALANCE 410
        /// and CASH_OUT_AMOUNT 411, which is the value SPSI_GlobalPayments pins for
        /// CASH_OUT_AMOUNT.
        /// </summary>
        AUTHORIZATION_NUMBER = 400, /***           OUTPUT           ***/
        HOST_RESPONSE_CODE,	        //OC{0,2}
        HOST_RESPONSE_TEXT,	        //OA{0,30}
        HOST_RESPONSE_ISO_CODE,	    //OA{0,10}
        RETRIEVAL_REFERENCE_NUMBER,	//OA{0,12}
        AMOUNT_DUE,		//NNNNNNNNNNNN.NN
        TRACE_NUMBER,   //TRACE NUMBER
        AVS_RESULT,	    //AVS_RESULT
        CVV_RESULT,	    //CVV2_RESULT
        CARD_BALANCE,	//CARD_BALANCE
        EBT_FOOD_BALANCE,//EBT FOOD BALANCE
        CASH_OUT_AMOUNT, //NNNNNNNNNNNN.NN
        HOST_TRANSACTION_REFERENCE_NUMBER, //NMRC(10)
        /// <summary>
        /// BATCH_NUMBER is 500 and the batch totals follow implicitly. BATCH_GIFT_ZERO_CARD_COUNT
        /// is 529, SALE_NETWORK_FEE_AMOUNT 530, NET_TIP_AMOUNT 538 and BATCH_RETURN_TIP_AMOUNT 540.
        /// SPSI_GlobalPayments pins 530 and 538 to match, so the gift members between them must
        /// keep their count.
        /// </summary>
        BATCH_NUMBER = 500,	//opt NRC{1,6}

        /*            Batch Totals            */
        BATCH_TOTAL_BALANCE_FLAG,	//N
        BATCH_TOTAL_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_TOTAL_COUNT,	//NNNNNNNNNN
        BATCH_SALE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_SALE_COUNT,	//NNNNNNNNNN
        BATCH_REFUND_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_REFUND_COUNT,	//NNNNNNNNNN
        BATCH_VOID_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_COUNT,	//NNNNNNNNNN
        BATCH_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_CASHBACK_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_CASHBACK_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_SURCHARGE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_SURCHARGE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_TAX_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_TAX_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_COUNT,	        //NNNNNNNNNN
        BATCH_GIFT_ACTIVATION_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_ACTIVATION_COUNT,	//NNNNNNNNNN
        BATCH_GIFT_REDEMPTION_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_REDEMPTION_COUNT,	//NNNNNNNNNN
        BATCH_GIFT_REFUND_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_REFUND_COUNT,	//NNNNNNNNNN
        BATCH_GIFT_RELOAD_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_RELOAD_COUNT,	//NNNNNNNNNN
        BATCH_GIFT_ZERO_CARD_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_GIFT_ZERO_CARD_COUNT,	//NNNNNNNNNN
        SALE_NETWORK_FEE_AMOUNT,	//NNNNNNNNNNNN.NN
        VOID_NETWORK_FEE_AMOUNT,	//NNNNNNNNNNNN.NN
        GIFT_ADD_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        GIFT_ADD_TIP_COUNT,	//NNNNNNNNNN
        GIFT_DEACTIVATION_AMOUNT,	//NNNNNNNNNNNN.NN
        GIFT_DEACTIVATION_COUNT,	//NNNNNNNNNN
        GIFT_REACTIVATION_AMOUNT,	//NNNNNNNNNNNN.NN
        GIFT_REACTIVATION_COUNT,	//NNNNNNNNNN
        NET_TIP_AMOUNT,	            //NNNNNNNNNNNN.NN
        NET_CASHBACK_AMOUNT,	    //NNNNNNNNNNNN.NN
        BATCH_RETURN_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        /// <summary>
        /// Pinned to 550 so the batch block can grow up to 549 without collision.
        /// </summary>
        HOST_NAME = 550,            //A{0,10}
        /// <summary>
        /// These run 600 to 603, with MERCH_CURRENCY_ALPHA_CODE at 603.
        /// </summary>
        DEMO_INDICATOR = 600,	    //N
        TERMINAL_ID,		//TID	//merchant level parameter
        /// <summary>
        /// The pattern comment lists more H placeholders than the 15 characters it states.
        /// </summary>
        MERCH_ID,		//HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH(15 chars)//merchant level parameter
        MERCH_CURRENCY_ALPHA_CODE,  //A{3}  // USD

        /*        Receipt Description Fields       */
        RECEIPT_HEADER1 = 700,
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
        BLANK_TIP_LINE_INDICATOR,   //Y or N
        TIP_ASSIST_LINE,            //Y or N
        TAX_REGISTRATION_NUMBER,	//OA{0,19}
        TAX_LABEL,					//OA{0,5}
        EMV_RESP_CODE,
        AUTH_CODES_HISTORY,
        INSTITUTION_IDENTIFICATION_NUMBER, //a{1-11}
        /* Parameters downloaded to the SPDH:  */

        /*               EMV Fields               */
        TERMINAL_CAPABILITIES = 800,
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
        /*                     Reports                */

        TRANSACTION_RECORD = 900,//OA{0,460}
        RAW_PRINT_DATA_SIZE=920,
        RAW_PRINT_DATA_TEXT,
        EMV_DATA_TAG=930,    //OA{0,460}
        EMV_DATA_VALUE,      //OA{0,460}
        REPORT_TAG_LABEL,    //OA{0,460}
        REPORT_TAG_VALUE,    //OA{0,460}

        /// <summary>
        /// Pinned to 934, which also equals the next implicit value after REPORT_TAG_VALUE, so both
        /// agree.
        /// </summary>
        ERROR_RESULT_CODE = 934,		
        ERROR_MESSAGE,		
        ACTIVITY_EVENT,
        ACTIVITY_DATA_AFFECTED,
        TOTAL_NUMBER_OF_RECORDS,
        /// <summary>
        /// The explicit 939 and 940 equal their implicit positions after TOTAL_NUMBER_OF_RECORDS at
        /// 938. Adding a member above this line would make the pin collide with it.
        /// </summary>
        CASH_DRAWER_STATUS = 939,
        CASH_DRAWER_CAPABALITY = 940,
    }
    /// <summary>
    /// Field identifiers for the First Data terminal, numbered implicitly from 1, so summaryreport
    /// is 21. Reordering changes every value.
    /// </summary>
    public enum SPSI_FirstData
    {
        transactiontype=1,
        baseamount,
        invoicenumber,
        clerkid,
        merchantid,
        taxamount,
        tipamount,
        transactiondate,
        transactiontime,
        terminallog,
        totalamount, 
        responsecode, 
        cardaccount, 
        cardissuercode, 
        approvalcode, 
        customerreceipt, 
        merchantreceipt, 
        terminalid, 
        terminalserialnumber, 
        settlementreport, 
        summaryreport
    }
    /// <summary>
    /// Field identifiers for the Heartland terminal, numbered implicitly from 1 with no gaps. The
    /// INPUT and OUTPUT markers are comments only and do not reserve any ranges.
    /// </summary>
    public enum SPSI_Heartland
    {
        Version=1,
        ECRId,          /***   INPUT   ***/
        SIPId,
        DeviceId,
        TransactionId,

        GatewayRspCode,     /***   OUTPUT   ***/
        GatewayRspMsg,
        Response,
        MultipleMessage,
        Result,
        ResultText,
        CardAcquisition,
        ResponseCode,
        ApprovalCode,
        ResponseText,
        TransactionTime,
        CardType,
        CardholderName,
        MaskedPAN,
        SignatureLine,
        PinVerified,
        ReferenceNumber,
        AuthorizedAmount,
        TipAmount,
        TipAdjustAllowed,
        QPSQualified,
        CashbackAmount,
        InvoiceNbr,

        EMV_AID,
        EMV_ApplicationName,
        EMV_TVR,
        EMV_TSI,
        EMV_CryptogramType,
        EMV_Cryptogram,

        MerchantName,
        SiteId,

        BatchId,            /***   Batch Close   ***/
        BatchSeqNbr,
        BatchStatus,
        OpenUtcDt,
        OpenTxnId,
        CloseUtcDt,
        CloseTxnId,
        BatchTxnCnt,
        BatchTxnAmt,

        BatchNumber,
        CardSummaryRecord,
        TransactionSummaryRecord,
        TransactionSummary,
        TotalAmount,
        BatchDetailRecord,
        RequestedAmount,
        AuthAmount,
        SettleAmount
    }
    /// <summary>
    /// Field identifiers for the Global Payments terminal. They follow the Elavon numbering but
    /// drop some members and pin the ones after each gap, so a shared name keeps the same number in
    /// both enums.
    /// </summary>
    public enum SPSI_GlobalPayments
    {
        ECR_TRANSACTION_AMOUNT = 1,    /***    INPUT            ***/
        ECR_TENDER_TYPE,           //not used
        ECR_CLERK_ID,              //not used
        ECR_INVOICE_NUMBER,        //not used
        ECR_AUTH_CODE,             //not used
        ECR_CUSTOMER_REFERENCE_NUMBER = 10, //not used
        ECR_REFERENCE_NUMBER,      //not used
        ECR_PAN_LAST_4,            //not used
        ECR_TRAN_TYPE_CLASS,       //not used

        ECR_RERPINT_TYPE = 50,     /***    OUTPUT             ***/
        ECR_PARAMETER_TYPE = 51,

        TRANSACTION_TYPE = 100,	    //see below.
        TRANSACTION_STATUS,	        //see below.
        TRANSACTION_DATE,			//yymmdd
        TRANSACTION_TIME,			//hhmmss
        TRANSACTION_AMOUNT,			//NNNNNNNNNNNN.NN
        TIP_AMOUNT,					//NNNNNNNNNNNN.NN
        CASHBACK_AMOUNT,			//NNNNNNNNNNNN.NN
        SURCHARGE_AMOUNT,			//NNNNNNNNNNNN.NN
        TAX_AMOUNT,					//NNNNNNNNNNNN.NN
        TOTAL_AMOUNT,				//NNNNNNNNNNNN.NN
        INVOICE_NUMBER,             //A{10}
        PURCHASE_ORDER_NUMBER,      //N{20}
        REFERENCE_NUMBER,	        //A{10}
        TRANSACTION_SEQUENCE_NUMBER,//A{10}
        TABLE_NUMBER,	            //A{10}
        TICKET_NUMBER,	            //A{10}
        /// <summary>
        /// Pinned to 117 because VOUCHER_NUMBER (116) is absent here. Without the pin it would
        /// become 116.
        /// </summary>
        SHIP_TO_POSTAL = 117,	            //A{16}
        CLERK_ID,		            //A{10}
        CLERK_NAME,	                //A{16}
        /// <summary>
        /// Pinned to 121 because NUMBER_OF_CARDS (120) is absent.
        /// </summary>
        DCC_OPTIN_FLAG = 121,	            //Y or N
        DCC_CONVERSION_RATE,        //N{6} - Numeric (4 digits + 2 decimals)
        DCC_CURRENCY_ALPHA_CODE,    //A{3}
        DCC_AMOUNT,                 //NNNNNNNNNNNN.NN
        DCC_TIP_AMOUNT,             //NNNNNNNNNNNN.NN
        DCC_TOTAL_AMOUNT,           //NNNNNNNNNNNN.NN
        ORIGINAL_TRANSACTION_AMOUNT,//NNNNNNNNNNNN.NN
        ORIGINAL_TIP_AMOUNT,        //NNNNNNNNNNNN.NN
        ORIGINAL_CASHBACK_AMOUNT,   //NNNNNNNNNNNN.NN
        ORIGINAL_SURCHARGE_AMOUNT,  //NNNNNNNNNNNN.NN
        ORIGINAL_TAX_AMOUNT,        //NNNNNNNNNNNN.NN
        ORIGINAL_TOTAL_AMOUNT,      //NNNNNNNNNNNN.NN
        /// <summary>
        /// Pinned to 134 because GIFT_CARD_REFERENCE_NUMBER (133) is absent.
        /// </summary>
        ORIGINAL_TRANSACTION_TYPE = 134,	//A20	
        NUMBER_OF_CUSTOMERS,	    //2

        CUSTOMER_CARD_TYPE = 300,   //see below
        CUSTOMER_CARD_DESCRIPTION,	//A{0-10}
        CUSTOMER_ACCOUNT_NUMBER,	//A{22}
        CUSTOMER_LANGUAGE,	        //A{2} - EN, ES, FR, etc
        CUSTOMER_NAME,	            //A{40}
        CUSTOMER_ACCOUNT_TYPE,	    //A{10} - SAVINGS, CHECKING, etc
        CUSTOMER_CARD_ENTRY_MODE,  	//see below
        CUSTOMER_NUMBER,            //A{10}
        EMV_AID,                    //HHHHHHHHHH
        EMV_TVR,                    //HHHHHHHHHH
        EMV_TSI,                    //HHHH
        EMV_APPLICATION_LABEL,      //A{16}
        CVM_RESULT,                 //Check enum CVM_TYPE
        CARD_NOT_PRESENT,           //Y or N
        AMOUNT_DUE_PAYMENT_TYPE,    //A - Amount Due PML, O - Other Cards, E - Shared Entry
        CUSTOMER_REFERENCE_NUMBER,  //A{11}
        EMV_TC,                     //HHHHHHHHHH
        /// <summary>
        /// Pinned to 318, which leaves 317 unassigned. This member has no counterpart in
        /// SPSI_Elavon.
        /// </summary>
        EMV_TTQ=318,                //HHHHHHHH

        AUTHORIZATION_NUMBER = 400, /***           OUTPUT           ***/
        HOST_RESPONSE_CODE,	        //OC{0,2}
        HOST_RESPONSE_TEXT,	        //OA{0,30}
        HOST_RESPONSE_ISO_CODE,	    //this should not be processed 
        RETRIEVAL_REFERENCE_NUMBER,	//OA{0,12}
        AMOUNT_DUE,		//NNNNNNNNNNNN.NN
        TRACE_NUMBER,   //TRACE NUMBER
        AVS_RESULT,	    //AVS_RESULT
        CVV_RESULT,	    //CVV2_RESULT
        /// <summary>
        /// Pinned to 411 because CARD_BALANCE and EBT_FOOD_BALANCE (409 and 410) are absent.
        /// </summary>
        CASH_OUT_AMOUNT = 411, //NNNNNNNNNNNN.NN
        HOST_TRANSACTION_REFERENCE_NUMBER, //NMRC(10)
        BATCH_NUMBER = 500,	//opt NRC{1,6}

        /*            Batch Totals            */
        BATCH_TOTAL_BALANCE_FLAG,	//N
        BATCH_TOTAL_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_TOTAL_COUNT,	//NNNNNNNNNN
        BATCH_SALE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_SALE_COUNT,	//NNNNNNNNNN
        BATCH_REFUND_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_REFUND_COUNT,	//NNNNNNNNNN
        BATCH_VOID_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_COUNT,	//NNNNNNNNNN
        BATCH_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_CASHBACK_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_CASHBACK_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_SURCHARGE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_SURCHARGE_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_TAX_AMOUNT,	//NNNNNNNNNNNN.NN
        BATCH_VOID_TAX_AMOUNT,	//NNNNNNNNNNNN.NN
        /// <summary>
        /// Pinned to 530 because the batch gift members (518 to 529) are absent.
        /// </summary>
        SALE_NETWORK_FEE_AMOUNT = 530,	//NNNNNNNNNNNN.NN
        VOID_NETWORK_FEE_AMOUNT,	//NNNNNNNNNNNN.NN
        /// <summary>
        /// Pinned to 538 because the gift tip, deactivation and reactivation members (532 to 537)
        /// are absent.
        /// </summary>
        NET_TIP_AMOUNT = 538,	            //NNNNNNNNNNNN.NN
        NET_CASHBACK_AMOUNT,	    //NNNNNNNNNNNN.NN
        BATCH_RETURN_TIP_AMOUNT,	//NNNNNNNNNNNN.NN
        HOST_NAME = 550,            //A{0,10}
        DEMO_INDICATOR = 600,	    //N
        TERMINAL_ID,		//TID	//merchant level parameter
        MERCH_ID,		//HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH(15 chars)//merchant level parameter
        MERCH_CURRENCY_ALPHA_CODE,  //A{3}  // USD

        /*        Receipt Description Fields       */
        RECEIPT_HEADER1 = 700,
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
        BLANK_TIP_LINE_INDICATOR,   //Y or N
        TIP_ASSIST_LINE,            //Y or N
        TAX_REGISTRATION_NUMBER,	//OA{0,19}
        TAX_LABEL,					//OA{0,5}
        EMV_RESP_CODE,              
        AUTH_CODES_HISTORY,         
        INSTITUTION_IDENTIFICATION_NUMBER, //a{1-11}
        /* Parameters downloaded to the SPDH:  */
/*               EMV Fields               */
TERMINAL_CAPABILITIES = 800,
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
        /*  Reports   */
TRANSACTION_RECORD = 900,//OA{0,460}
        RAW_PRINT_DATA_SIZE = 920,
        RAW_PRINT_DATA_TEXT,
        EMV_DATA_TAG = 930,    //OA{0,460}
        EMV_DATA_VALUE,      //OA{0,460}
        REPORT_TAG_LABEL,    //OA{0,460}
        REPORT_TAG_VALUE,    //OA{0,460}

        /// <summary>
        /// Pinned to 934, which equals the next implicit value after REPORT_TAG_VALUE. This enum
        /// stops at TOTAL_NUMBER_OF_RECORDS (938) and has no cash drawer fields.
        /// </summary>
        ERROR_RESULT_CODE = 934,		
        ERROR_MESSAGE,		
        ACTIVITY_EVENT,
        ACTIVITY_DATA_AFFECTED,
        TOTAL_NUMBER_OF_RECORDS
    }
}
