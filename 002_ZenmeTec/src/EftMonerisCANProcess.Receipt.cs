/*
 * Builds three printable receipts for one card transaction: a merchant copy, a cardholder copy and
 * a shortened cardholder receipt. The input is the key/value reply held in mValues, keyed by
 * SPSI_Moneris constants. ReceiptToPrint walks the reply in a fixed order: header, transaction
 * type, card data, date, references, amounts, status, verification, EMV data, agreement and
 * retention text, and footer. Each line is appended through AddLineToTicket or BlankLine, which
 * take a text buffer and its line counter by reference. The merchant header is stored with
 * SetMerchantNameAndAddress so a later duplicate can read it back with GetMerchantNameAndAddress.
 * Each finished buffer is wrapped as an object with a LineCount and a Lines array; if nothing
 * financial was found, or any step throws, all three outputs are empty strings.
 */
using System;
using System.Globalization;
using static ZenmeTec.Eft450.RenlarexErrorProcessing;
using static ZenmeTec.MainWindow;
namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
		/***************
         * Section :   *
         * Receipts    *
         ***************/
         #region ---- Receipts
         private void ReceiptToPrint(int languageMerch, int noCheck, bool duplicate, int deviceModel, out string receiptCustomer, out string receiptMerchant, out string receiptShort)
        {
			// localtests is passed by reference to every AddLineToTicket call. The blocks below
			// set it just before appending, to 3 for the transaction type, duplicate, training and
			// amount lines and to 0 for the others, so a block does not rely on whatever value the
			// previous call left in it.
			int localtests=0;
			string lineToAdd="";
			// lineMerchant, lineCustomer and lineShortened accumulate the three receipts line by
			// line. They are only turned into their final wrapped form at the very end, and only
			// when financialItems is true.
			string lineMerchant="";
			string lineCustomer="";
			string lineShortened="";
			// Each counter follows its buffer: AddLineToTicket and BlankLine receive the pair
			// together. The final count becomes the LineCount value written into that receipt's
			// wrapper, so a counter must only be changed alongside its own buffer.
			int iLineMerchant=0;
			int iLineCustomer=0;
			int iLineShortened=0;
			// Language used for the cardholder copy and the shortened receipt. It comes from
			// CUSTOMER_LANGUAGE when the reply has it and falls back to the merchant language
			// otherwise, so both copies can differ in language.
			int iCustomerLanguage=0;
			// Receives the padded card-number line of the cardholder copy. The shortened receipt
			// reuses it, followed by the account type text kept in status.
			string barLine="";
			// Set only when a tip, cashback or surcharge amount greater than zero was printed. The
			// TOTAL line is written only when this flag is true, so a plain sale shows just its
			// AMOUNT line.
			bool amountItems=false;
			// cardFlashType is the card name shown on the merchant and cardholder copies, with
			// FLASH replaced by INTERAC. cardType keeps the raw name for the first line of the
			// shortened receipt.
			string cardFlashType="";
			string cardType="";
			// Customer-language transaction description, kept for the shortened receipt's first
			// line.
			string transactionDescription="";
			// Numeric transaction type parsed from TRANSACTION_TYPE. It stays 0 when the key is
			// absent, and the signature rules near the end of the method compare it against fixed
			// codes.
			int typeOfTrans=0;
			string strMerchantName="";
			string strMerchantAddress1="";
			string strMerchantAddress2="";
			// Built as HH:MM:SS from TRANSACTION_TIME and appended to the date line. It stays
			// empty when no time is present, which leaves a trailing space after the date.
			string transactionTimeFormatted="";
			string referenceNumber="";
			string entryMode ="";
			// txRefNumber and authorisationNumber hold the padded cardholder-copy lines, so the
			// shortened receipt can print exactly the same text without rebuilding it.
			string txRefNumber="";
			string authorisationNumber="";
			string tempStr="";
			int textLength=0;
			bool gotLineItem=false;
			// Purchase amount in currency units. It is filled from TOTAL_AMOUNT in the
			// partial-approval block or from TRANSACTION_AMOUNT otherwise. Its staying at zero is
			// what lets the TRANSACTION_AMOUNT block run.
			decimal amountPurchased = 0.0m;
			// Short "label: $amount" texts for the shortened receipt. tip_amount and
			// amount_PartialApproval go on the left of their lines and total_amount on the right.
			string tip_amount="";
			string total_amount="";
			// Becomes true as soon as any transaction field is printed. If it is still false at
			// the end, all three receipts are returned empty instead of holding just a header and
			// footer.
			bool financialItems=false;
			// Set when the reply carries a positive partial amount. Status 540 clears it again,
			// which suppresses the partially-approved banner further down.
			bool partialApproval=false;
			string amount_PartialApproval="";
			// Result of IsApprovedFromIsoCode for the host ISO code. It stays false when no ISO
			// code is present.
			bool  bValidISOcode = false;
			// Despite its name, this holds the customer-language account type description. It is
			// placed at the right edge of the card-number line on the shortened receipt.
			string status="";
                    try
                    {
                        // Convert.ToInt32 throws on a non-numeric value. That exception is caught
                        // below, and all three receipts come back empty.
                        if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_LANGUAGE))
                        {
                            iCustomerLanguage = Convert.ToInt32(mValues[SPSI_Moneris.CUSTOMER_LANGUAGE]);
                        }
                        else
                        {
                            iCustomerLanguage = languageMerch;
                        }
                        // The title is printed for a reply that has a transaction type, or for any
                        // duplicate even without one. The merchant copy uses the merchant language
                        // and the other two copies use the customer language.
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TYPE) || duplicate)
                        {
                            localtests = 0;

                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "TRANSACTION RECORD";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "RELEVE DE TRANSACTION";

                            // Title lines are padded to width 38 with the extra true flag, while
                            // the combined shortened title below is padded to 40. If the language
                            // matches neither constant, lineToAdd keeps its previous value.
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "TRANSACTION RECORD";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "RELEVE DE TRANSACTION";

                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            // The shortened receipt gets a single combined title that already
                            // names the cardholder copy. Only the merchant and cardholder buffers
                            // receive the blank line that follows.
                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "TRANSACTION RECORD / CARDHOLDER COPY";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "RELEVE DE TRANSACTION / COPIE DU CLIENT";


                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);
                        }

                        // The same padded merchant-name line is appended to both the merchant and
                        // cardholder buffers, with no language branch. The raw value is also kept
                        // in strMerchantName so it can be saved as the header below.
                        if (mValues.ContainsKey(SPSI_Moneris.MERCHANT_NAME))
                        {
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.MERCHANT_NAME];
                            strMerchantName = mValues[SPSI_Moneris.MERCHANT_NAME];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        // The address lines follow the same pattern as the name: printed on both
                        // full copies and kept for the saved header. The shortened receipt carries
                        // no merchant header at all.
                        if (mValues.ContainsKey(SPSI_Moneris.MERCHANT_ADDRESS1))
                        {
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.MERCHANT_ADDRESS1];
                            strMerchantAddress1 = mValues[SPSI_Moneris.MERCHANT_ADDRESS1];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        if (mValues.ContainsKey(SPSI_Moneris.MERCHANT_ADDRESS2))
                        {
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.MERCHANT_ADDRESS2];
                            strMerchantAddress2 = mValues[SPSI_Moneris.MERCHANT_ADDRESS2];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        // The header is stored only when the reply contained a merchant name. A
                        // reply without one leaves any previously stored header in place for
                        // duplicates to read.
                        if (strMerchantName != "")
                        {
                            // Save Header value
                            SetMerchantNameAndAddress(strMerchantName, strMerchantAddress1, strMerchantAddress2);
                        }

                        // if duplicate, header may be saved
                        if (duplicate)
                        {
                            // read saved header
                            GetMerchantNameAndAddress(ref strMerchantName, ref strMerchantAddress1, ref strMerchantAddress2);
                            // When no header has been stored, the name comes back null. All three
                            // fields are reset to empty strings so the != "" tests below skip
                            // printing instead of passing null on.
                            if (strMerchantName == null)
                            {
                                strMerchantName = "";
                                strMerchantAddress1 = "";
                                strMerchantAddress2 = "";
                            }
                            // On a duplicate, the stored header is printed here. This is separate
                            // from the mValues header block above, so it prints regardless of what
                            // that block added.
                            if (strMerchantName != "")
                            {
                                localtests = 0;
                                lineToAdd = strMerchantName;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            }
                            if (strMerchantAddress1 != "")
                            {
                                localtests = 0;
                                lineToAdd = strMerchantAddress1;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            }
                            if (strMerchantAddress2 != "")
                            {
                                localtests = 0;
                                lineToAdd = strMerchantAddress2;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 38, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            }
                        }

                        // add bar if header present
                        if (mValues.ContainsKey(SPSI_Moneris.MERCHANT_NAME) || (strMerchantName != ""))
                        {
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);
                        }

                        // TRANSACTION_TYPE must be numeric, or Convert.ToInt32 throws and the
                        // catch empties every receipt. typeOfTrans is kept for the signature rules
                        // near the end.
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TYPE))
                        {
                            localtests = 3;
                            typeOfTrans = Convert.ToInt32(mValues[SPSI_Moneris.TRANSACTION_TYPE]);
                            if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TYPE))
                            {
                                lineToAdd = GetTransactionDescriptionFromCode(languageMerch, mValues[SPSI_Moneris.TRANSACTION_TYPE], deviceModel);
                                // Only the merchant-language description decides whether this
                                // counts as financial content. An empty description adds an empty
                                // padded line but does not set financialItems.
                                if (lineToAdd != "")
                                    financialItems = true;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                // get cust
                                lineToAdd = GetTransactionDescriptionFromCode(iCustomerLanguage, mValues[SPSI_Moneris.TRANSACTION_TYPE], deviceModel);
                                transactionDescription = lineToAdd;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            }
                        }

                        // The duplicate banner goes on all three receipts. The shortened receipt
                        // gets the customer-language text, because it reuses the line just built
                        // for the cardholder copy.
                        if (duplicate)
                        {
                            localtests = 3;
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "DUPLICATE";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "DUPLICATA";
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "DUPLICATE";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "DUPLICATA";
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                        }

                        // The training marker also goes on all three receipts, and it counts as
                        // financial content even when nothing else in the reply does.
                        if (mValues.ContainsKey(SPSI_Moneris.TRAINING_INDICATOR))
                        {
                            localtests = 3;
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "TRAINING";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "FORMATION";

                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "TRAINING";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "FORMATION";

                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 42, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }
                        // These blank lines are added unconditionally. They separate the title
                        // block from the card details even when some of the earlier sections were
                        // skipped.
                        BlankLine(ref lineMerchant, ref iLineMerchant);
                        BlankLine(ref lineCustomer, ref iLineCustomer);

                        if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_NAME))
                        {
                            localtests = 0;
                            cardFlashType = mValues[SPSI_Moneris.CUSTOMER_CARD_NAME];
                            cardType = cardFlashType;

                            // Only the displayed name is changed. The later signature checks
                            // compare cardFlashType, so they see INTERAC rather than FLASH.
                            if (cardFlashType == "FLASH")
                                cardFlashType = "INTERAC";

                            // The label is localized but the card name itself is printed as
                            // received. Lines in this section are padded to 40 without the extra
                            // flag used for titles.
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "CARD TYPE: " + cardFlashType;
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "TYPE CARTE: " + cardFlashType;

                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "CARD TYPE: " + cardFlashType;
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "TYPE CARTE: " + cardFlashType;

                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        // GetAccountTypeFromCode is called once per language so each copy shows
                        // the description in its own language.
                        if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE))
                        {
                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "ACCOUNT TYPE: " + GetAccountTypeFromCode(languageMerch, mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE]);
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "TYPE COMPTE: " + GetAccountTypeFromCode(languageMerch, mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE]);
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            // The customer-language account type is kept in status for the right
                            // side of the shortened receipt's card line.
                            status = GetAccountTypeFromCode(iCustomerLanguage, mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE]);
                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "ACCOUNT TYPE: " + GetAccountTypeFromCode(iCustomerLanguage, mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE]);
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "TYPE COMPTE: " + GetAccountTypeFromCode(iCustomerLanguage, mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_TYPE]);
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;
                        }

                        // The card value is printed exactly as it arrives in
                        // CUSTOMER_ACCOUNT_NUMBER. The customer-language line is also kept in
                        // barLine for the shortened receipt.
                        if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_ACCOUNT_NUMBER))
                        {
                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "CARD: " + mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_NUMBER];
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "CARTE: " + mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_NUMBER];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "CARD: " + mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_NUMBER];
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "CARTE: " + mValues[SPSI_Moneris.CUSTOMER_ACCOUNT_NUMBER];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            barLine = lineToAdd;
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        // format time
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TIME))
                        {
                            // The value must have at least six characters, or Substring throws and
                            // the catch returns empty receipts. For example, "143005" becomes
                            // "14:30:05".
                            localtests = 0;
                            tempStr = mValues[SPSI_Moneris.TRANSACTION_TIME] ?? "";
                            transactionTimeFormatted = tempStr.Substring(0, 2) + ":" + tempStr.Substring(2, 2) + ":" + tempStr.Substring(4, 2);
                        }


                        // now date time
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_DATE))
                        {
                            // The first six characters of TRANSACTION_DATE are split into three
                            // two-character groups joined by slashes, followed by the formatted
                            // time. A value shorter than six characters throws, and the catch
                            // returns empty receipts.
                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                            {
                                tempStr = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                                lineToAdd = tempStr.Substring(0, 2) + "/" + tempStr.Substring(2, 2) + "/" + tempStr.Substring(4, 2) + " " + transactionTimeFormatted;
                                lineToAdd = "DATE/TIME: " + lineToAdd;
                            }
                            else if (languageMerch == LANGUAGE_FRW)
                            {
                                tempStr = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                                lineToAdd = tempStr.Substring(0, 2) + "/" + tempStr.Substring(2, 2) + "/" + tempStr.Substring(4, 2) + " " + transactionTimeFormatted;
                                lineToAdd = "DATE/HEURE: " + lineToAdd;
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                            {
                                tempStr = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                                lineToAdd = tempStr.Substring(0, 2) + "/" + tempStr.Substring(2, 2) + "/" + tempStr.Substring(4, 2) + " " + transactionTimeFormatted;
                                lineToAdd = "DATE/TIME: " + lineToAdd;
                            }
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                            {
                                tempStr = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                                lineToAdd = tempStr.Substring(0, 2) + "/" + tempStr.Substring(2, 2) + "/" + tempStr.Substring(4, 2) + " " + transactionTimeFormatted;
                                lineToAdd = "DATE/HEURE: " + lineToAdd;
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            // The date line is the only detail line from this part of the reply
                            // that also goes on the shortened receipt.
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                        }


                        // TERMINAL_ID and the entry mode are only collected here. They are printed
                        // inside the reference line, and entryMode also selects the chip messages
                        // and signature rules further down.
                        if (mValues.ContainsKey(SPSI_Moneris.TERMINAL_ID))
                        {
                            referenceNumber = mValues[SPSI_Moneris.TERMINAL_ID];
                        }

                        if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_ENTRY_MODE))
                        {
                            entryMode = mValues[SPSI_Moneris.CUSTOMER_CARD_ENTRY_MODE];
                        }

                        // The reference line joins terminal id, sequence number and entry mode
                        // with single spaces. With values A, B and C it reads "REFERENCE #: A B
                        // C". A missing terminal id or entry mode leaves an extra space where it
                        // would be.
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_SEQUENCE_NUMBER))
                        {
                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                            {
                                lineToAdd = "REFERENCE #: " + referenceNumber + " " + mValues[SPSI_Moneris.TRANSACTION_SEQUENCE_NUMBER] + " " + entryMode;
                            }
                            else if (languageMerch == LANGUAGE_FRW)
                            {
                                lineToAdd = "# REFERENCE: " + referenceNumber + " " + mValues[SPSI_Moneris.TRANSACTION_SEQUENCE_NUMBER] + " " + entryMode;
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                            {
                                lineToAdd = "REFERENCE #: " + referenceNumber + " " + mValues[SPSI_Moneris.TRANSACTION_SEQUENCE_NUMBER] + " " + entryMode;
                            }
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                            {
                                lineToAdd = "# REFERENCE: " + referenceNumber + " " + mValues[SPSI_Moneris.TRANSACTION_SEQUENCE_NUMBER] + " " + entryMode;
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            // The padded customer line is kept whole so the shortened receipt can
                            // print the same reference text.
                            txRefNumber = lineToAdd;
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }


                        // An authorization number only counts when the key is present and
                        // non-empty. hasAuthNo later decides whether the host response or
                        // "TRANSACTION NOT COMPLETED" is printed.
                        Boolean hasAuthNo = false;
                        if (mValues.ContainsKey(SPSI_Moneris.AUTHORIZATION_NUMBER) && mValues[SPSI_Moneris.AUTHORIZATION_NUMBER] != "")
                        {
                            hasAuthNo = true;
                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "AUTH#: " + mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "NO AUTOR: " + mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)

                                lineToAdd = "AUTH#: " + mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "NO AUTOR: " + mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                            // The padded customer line is kept so the shortened status line can
                            // place the host result to its right.
                            authorisationNumber = lineToAdd;
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }


                        BlankLine(ref lineMerchant, ref iLineMerchant);
                        BlankLine(ref lineCustomer, ref iLineCustomer);


                        // All amounts arrive as strings of cents. They are parsed with the
                        // invariant culture and divided by 100, so "2500" becomes 25.00. A
                        // non-numeric value throws, and the catch empties all receipts.
                        if (mValues.ContainsKey(SPSI_Moneris.PARTIAL_AMOUNT) && mValues[SPSI_Moneris.PARTIAL_AMOUNT].Length > 0)
                        {
                            localtests = 3;

                            decimal decPartAmount = Convert.ToDecimal(mValues[SPSI_Moneris.PARTIAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                            if (decPartAmount > 0)
                            {
                                partialApproval = true;
                                // The full purchase amount comes from TOTAL_AMOUNT here. If that
                                // key is missing or empty, amountPurchased stays 0 and the AMOUNT
                                // line below shows $0.00.
                                if (mValues.ContainsKey(SPSI_Moneris.TOTAL_AMOUNT))
                                {
                                    if (mValues[SPSI_Moneris.TOTAL_AMOUNT] != "")
                                    {
                                        amountPurchased = Convert.ToDecimal(mValues[SPSI_Moneris.TOTAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                                    }
                                }
                                // decPartAmount is reused: it temporarily holds the full purchase
                                // amount for the AMOUNT line, then is reloaded with the partial
                                // amount further down.
                                decPartAmount = amountPurchased;

                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    // Amount lines right-align the money text. The label is padded
                                    // to 32 minus the amount's length and the amount is appended,
                                    // so "$25.00" (6 characters) gets a label width of 26.
                                    // ToString("0.00") uses the current culture, unlike the
                                    // invariant-culture parsing.
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AMOUNT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " MONTANT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AMOUNT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " MONTANT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);

                                // The partial amount is parsed again, so the lines below and the
                                // amount-due calculation use the approved part rather than the
                                // total.
                                decPartAmount = Convert.ToDecimal(mValues[SPSI_Moneris.PARTIAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " PARTIALLY APPROVED";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AUTORISATION PARTIELLE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " PARTIALLY APPROVED";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + decPartAmount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AUTORISATION PARTIELLE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                financialItems = true;


                                // This "AMOUNT: $x" text carries the partially approved amount,
                                // not the total. It becomes the right side of the shortened
                                // receipt's first line.
                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "AMOUNT: $" + decPartAmount.ToString("0.00");
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "MONTANT: $" + decPartAmount.ToString("0.00");
                                }
                                amount_PartialApproval = lineToAdd;
                            }

                            // At this point decPartAmount holds the partial amount whenever the
                            // branch above ran; a non-positive partial amount skips this block.
                            if (decPartAmount > 0)
                            {
                                // The amount due is the total minus the approved part. For
                                // example, a total of 25.00 with 10.00 approved prints AMOUNT DUE
                                // $15.00. The line is omitted when the result is zero or negative,
                                // including when the total was missing.
                                decPartAmount = amountPurchased - decPartAmount;
                                if (decPartAmount > 0)
                                {
                                    if (languageMerch == LANGUAGE_ENG)
                                    {
                                        tempStr = "$" + decPartAmount.ToString("0.00");
                                        textLength = tempStr.Length;
                                        lineToAdd = " AMOUNT DUE";
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                        lineToAdd = lineToAdd + tempStr;
                                    }
                                    else if (languageMerch == LANGUAGE_FRW)
                                    {
                                        tempStr = "$" + decPartAmount.ToString("0.00");
                                        textLength = tempStr.Length;
                                        lineToAdd = " MONTANT DU";
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                        lineToAdd = lineToAdd + tempStr;
                                    }
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                    {
                                        tempStr = "$" + decPartAmount.ToString("0.00");
                                        textLength = tempStr.Length;
                                        lineToAdd = " AMOUNT DUE";
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                        lineToAdd = lineToAdd + tempStr;
                                    }
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                    {
                                        tempStr = "$" + decPartAmount.ToString("0.00");
                                        textLength = tempStr.Length;
                                        lineToAdd = " MONTANT DU";
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                        lineToAdd = lineToAdd + tempStr;
                                    }
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                }

                            }
                        }

                        // TRANSACTION_AMOUNT is used only when the partial-approval block did not
                        // set amountPurchased. This keeps a partial approval from printing a
                        // second AMOUNT line.
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_AMOUNT) && mValues[SPSI_Moneris.TRANSACTION_AMOUNT].Length > 0 && amountPurchased == 0m)
                        {
                            localtests = 3;
                            decimal amount = Convert.ToDecimal(mValues[SPSI_Moneris.TRANSACTION_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                            if (amount > 0)
                            {
                                amountPurchased = amount;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AMOUNT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " MONTANT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    // amountPurchased was just set to amount, so this branch
                                    // prints the same value as the other three.
                                    tempStr = "$" + amountPurchased.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " AMOUNT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " MONTANT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                financialItems = true;


                                // The shortened receipt's first line reuses
                                // amount_PartialApproval, so on an ordinary sale it carries the
                                // transaction amount.
                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "AMOUNT: $" + amountPurchased.ToString("0.00");
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "MONTANT: $" + amountPurchased.ToString("0.00");
                                }
                                amount_PartialApproval = lineToAdd;
                            }
                        }


                        // Tip, cashback and surcharge each set amountItems when positive, and that
                        // enables the TOTAL line further down.
                        if (mValues.ContainsKey(SPSI_Moneris.TIP_AMOUNT) && mValues[SPSI_Moneris.TIP_AMOUNT].Length > 0)
                        {
                            localtests = 3;
                            decimal amount = Convert.ToDecimal(mValues[SPSI_Moneris.TIP_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                            if (amount > 0)
                            {
                                amountItems = true;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " TIP";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " POURBOIRE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " TIP";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " POURBOIRE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                financialItems = true;

                                // Kept as the left side of the shortened receipt's tip line, with
                                // the total on the right.
                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "TIP :$" + amount.ToString("0.00");
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "POURB: $" + amount.ToString("0.00");
                                }
                                tip_amount = lineToAdd;
                            }
                        }

                        // Cashback is printed the same way as the tip, including the short text
                        // kept for the shortened receipt.
                        if (mValues.ContainsKey(SPSI_Moneris.CASHBACK_AMOUNT) && mValues[SPSI_Moneris.CASHBACK_AMOUNT].Length > 0)
                        {
                            localtests = 3;
                            decimal amount = Convert.ToDecimal(mValues[SPSI_Moneris.CASHBACK_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                            if (amount > 0)
                            {
                                amountItems = true;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " CASHBACK";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " REMISE D'ARGENT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " CASHBACK";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " REMISE D'ARGENT";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                financialItems = true;

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "CASHBACK: $" + amount.ToString("0.00");
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "RETRAIT: $" + amount.ToString("0.00");
                                }
                                // The cashback text is stored in tip_amount. When both a tip and
                                // cashback are present, the shortened receipt shows the cashback
                                // text in that slot.
                                tip_amount = lineToAdd;
                            }
                        }

                        // The surcharge line is built the same way, but it is also appended to the
                        // shortened receipt directly, using the customer-language text.
                        if (mValues.ContainsKey(SPSI_Moneris.SURCHARGE_AMOUNT) && mValues[SPSI_Moneris.SURCHARGE_AMOUNT].Length > 0)
                        {
                            localtests = 3;
                            decimal amount = Convert.ToDecimal(mValues[SPSI_Moneris.SURCHARGE_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                            if (amount > 0)
                            {
                                amountItems = true;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " SURCHARGE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " SURCHARGE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " SURCHARGE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    tempStr = "$" + amount.ToString("0.00");
                                    textLength = tempStr.Length;
                                    lineToAdd = " SURCHARGE";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                    lineToAdd = lineToAdd + tempStr;
                                }
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                financialItems = true;
                            }
                        }

                        // TOTAL is printed only when some extra amount made amountItems true. Its
                        // value is read directly from TOTAL_AMOUNT, not summed from the lines
                        // above.
                        if (mValues.ContainsKey(SPSI_Moneris.TOTAL_AMOUNT) && mValues[SPSI_Moneris.TOTAL_AMOUNT].Length > 0 && amountItems)
                        {
                            localtests = 3;
                            decimal decTotalAmount = Convert.ToDecimal(mValues[SPSI_Moneris.TOTAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                            if (languageMerch == LANGUAGE_ENG)
                            {
                                tempStr = "$" + decTotalAmount.ToString("0.00");
                                textLength = tempStr.Length;
                                lineToAdd = " TOTAL";
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                lineToAdd = lineToAdd + tempStr;
                            }
                            else if (languageMerch == LANGUAGE_FRW)
                            {
                                tempStr = "$" + decTotalAmount.ToString("0.00");
                                textLength = tempStr.Length;
                                lineToAdd = " TOTAL";
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                lineToAdd = lineToAdd + tempStr;
                            }
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            if (iCustomerLanguage == LANGUAGE_ENG)
                            {
                                tempStr = "$" + decTotalAmount.ToString("0.00");
                                textLength = tempStr.Length;
                                lineToAdd = " TOTAL";
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                lineToAdd = lineToAdd + tempStr;
                            }
                            else if (languageMerch == LANGUAGE_FRW)
                            {
                                tempStr = "$" + decTotalAmount.ToString("0.00");
                                textLength = tempStr.Length;
                                lineToAdd = " TOTAL";
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (32 - textLength));
                                lineToAdd = lineToAdd + tempStr;
                            }
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            financialItems = true;
                            if (iCustomerLanguage == LANGUAGE_ENG)
                            {
                                lineToAdd = "TOTAL: $" + decTotalAmount.ToString("0.00");
                            }
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                            {
                                lineToAdd = "TOTAL: $" + decTotalAmount.ToString("0.00");
                            }
                            // Kept for the right side of the shortened receipt's tip line. It
                            // stays empty when no TOTAL line was printed.
                            total_amount = lineToAdd;
                        }

                        // Blank lines mark the end of the amount section on both full copies,
                        // whether or not any amount was printed.
                        BlankLine(ref lineMerchant, ref iLineMerchant);
                        BlankLine(ref lineCustomer, ref iLineCustomer);


                        // The shortened receipt body is assembled here from values saved above.
                        // These lines are added even when the matching fields were absent, in
                        // which case they are padded empty strings.
                        localtests = 0;

                        // shotenedReceipt
                        if (transactionDescription == "REMISE D'ACHAT")
                        {
                            // Only this exact customer-language description is replaced with a
                            // shorter form for the shortened receipt.
                            transactionDescription = "REMISE ACHAT";
                        }

                            // The raw card name is used here, so a FLASH card reads FLASH on the
                            // shortened receipt.
                            lineToAdd = cardType + " - " + transactionDescription;

                            // The left text is padded to 40 minus the length of the right text,
                            // and the right text is appended. With "AMOUNT: $25.00" (14
                            // characters), the left part gets a width of 26.
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, (40 - amount_PartialApproval.Length)) + amount_PartialApproval;
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                            // The tip/total line is added only when a tip or cashback text exists.
                            // total_amount may still be empty, in which case only the tip side
                            // appears.
                            if (tip_amount != "")
                            {
                                lineToAdd = TextWithSpaceAtTheEnd(tip_amount, (40 - total_amount.Length)) + total_amount;
                                AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            }

                            // The card-number line is reused with the account type placed at its
                            // right edge.
                            lineToAdd = TextWithSpaceAtTheEnd(barLine, (40 - status.Length)) + status;
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                            lineToAdd = txRefNumber;
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                            lineToAdd = "";

                        // Statuses 11, 19, 22 and 540 take the else branch below, which always
                        // ends with "TRANSACTION NOT COMPLETED". Any other status is reported
                        // through the chip and host-response checks.
                        if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_STATUS))
                        {
                            if (mValues[SPSI_Moneris.TRANSACTION_STATUS] != "11" &&
                                mValues[SPSI_Moneris.TRANSACTION_STATUS] != "19" &&
                                mValues[SPSI_Moneris.TRANSACTION_STATUS] != "22" &&
                                mValues[SPSI_Moneris.TRANSACTION_STATUS] != "540")
                            {
                                // Status 01 adds a chip malfunction line and then still falls
                                // through to the host-response check below.
                                if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "01")
                                {
                                    if (languageMerch == LANGUAGE_ENG)
                                        lineToAdd = "CHIP CARD MALFUNCTION";
                                    else if (languageMerch == LANGUAGE_FRW)
                                        lineToAdd = "DEFAILLANCE CARTE A PUCE";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "CHIP CARD MALFUNCTION";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "DEFAILLANCE CARTE A PUCE";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    financialItems = true;

                                }

                                // bValidISOcode stays false when there is no ISO code, so the
                                // branch below then depends only on hasAuthNo.
                                if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_ISO_CODE))
                                {
                                    bValidISOcode = IsApprovedFromIsoCode(mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE]);
                                }
                                // The test reduces to hasAuthNo || !bValidISOcode. So "TRANSACTION
                                // NOT COMPLETED" in the else branch appears only when there is no
                                // authorization number and the ISO code counts as approved.
                                if (hasAuthNo || (!hasAuthNo && !bValidISOcode))
                                {
                                    if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_ISO_CODE))
                                    {
                                        lineToAdd = mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE] ?? "";
                                        if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_CODE))
                                        {
                                            // With ISO code "12" and host code "345", the text
                                            // starts "12/345 " and is followed by the description
                                            // from GetDescTransactionStatusFromIsoCode. An empty
                                            // ISO code leaves just the description.
                                            if (lineToAdd != "")
                                                lineToAdd = lineToAdd + "/" + mValues[SPSI_Moneris.HOST_RESPONSE_CODE] + " ";
                                            lineToAdd += GetDescTransactionStatusFromIsoCode(languageMerch, mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE]);
                                        }
                                        else
                                        {
                                            // Without a host response code, the ISO code text
                                            // built above is replaced by the cancellation message.
                                            if (languageMerch == LANGUAGE_ENG)
                                                lineToAdd = "TRANSACTION CANCELLED";
                                            else if (languageMerch == LANGUAGE_FRW)
                                                lineToAdd = "OPERATION ANNULEE";
                                        }

                                        localtests = 0;
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                        AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                        // The customer-language text is rebuilt the same way and
                                        // kept in tempStr before padding, so the shortened receipt
                                        // can shorten it separately.
                                        lineToAdd = mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE] ?? "";
                                        if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_CODE))
                                        {
                                            if (lineToAdd != "")
                                                lineToAdd = lineToAdd + "/" + mValues[SPSI_Moneris.HOST_RESPONSE_CODE] + " ";
                                            lineToAdd += GetDescTransactionStatusFromIsoCode(iCustomerLanguage, mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE]);
                                        }
                                        else
                                        {
                                            if (iCustomerLanguage == LANGUAGE_ENG)
                                                lineToAdd = "TRANSACTION CANCELLED";
                                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                                lineToAdd = "OPERATION ANNULEE";
                                        }
                                        tempStr = lineToAdd;

                                        localtests = 0;
                                        lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);

                                        AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);

                                        //shortened
                                        localtests = 0;
                                        // When an authorization line exists, the shortened result
                                        // is placed to its right on one 40-column line. Otherwise
                                        // it stands alone on its line.
                                        tempStr=ModifyResultForShortReceipt(tempStr);
                                        if (authorisationNumber != "")
                                        {
                                            lineToAdd = TextWithSpaceAtTheEnd(authorisationNumber, (40 - tempStr.Length)) + tempStr;
                                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                        }
                                        else
                                        {
                                            lineToAdd = TextWithSpaceAtTheEnd(tempStr, 40, true);

                                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                        }

                                        lineToAdd = "";
                                    }

                                }
                                else
                                {
                                    // This branch runs when there is no authorization number and
                                    // the ISO code was judged approved.
                                    if (languageMerch == LANGUAGE_ENG)
                                        lineToAdd = "TRANSACTION NOT COMPLETED";
                                    else if (languageMerch == LANGUAGE_FRW)
                                        lineToAdd = "TRANSACTION NON COMPLETEE";

                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "TRANSACTION NOT COMPLETED";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "TRANSACTION NON COMPLETEE";

                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    lineToAdd = "";
                                }
                            }
                            else
                            {

                                // Statuses 19, 11 and 540 each add their own message first. Status
                                // 22 adds none, and every status in this branch then gets
                                // "TRANSACTION NOT COMPLETED".
                                if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "19")
                                {
                                    if (languageMerch == LANGUAGE_ENG)
                                        lineToAdd = "CARD REMOVED - 991";
                                    else if (languageMerch == LANGUAGE_FRW)
                                        lineToAdd = "CARTE RETIREE - 991";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "CARD REMOVED - 991";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "CARTE RETIREE - 991";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);

                                }
                                else if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "11")
                                {
                                    if (languageMerch == LANGUAGE_ENG)
                                        lineToAdd = "DECLINED BY CARD - 990";
                                    else if (languageMerch == LANGUAGE_FRW)
                                        lineToAdd = "REFUSEE PAR LA CARTE - 990";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "DECLINED BY CARD - 990";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "REFUSEE PAR LA CARTE - 990";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);

                                }
                                else if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "540")
                                {
                                    // Clearing the flag stops the "TRANSACTION PARTIALLY APPROVED"
                                    // banner later on, although the partial amount lines above
                                    // were already added.
                                    partialApproval = false;

                                    if (languageMerch == LANGUAGE_ENG)
                                        lineToAdd = "CANCELLED PARTIAL APPROVAL";
                                    else if (languageMerch == LANGUAGE_FRW)
                                        lineToAdd = "AUTORISATION PARTIELLE ANNULEE";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "CANCELLED PARTIAL APPROVAL";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "AUTORISATION PARTIELLE ANNULEE";


                                    localtests = 0;
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);


                                }


                                // This closing message is added for every status in this branch,
                                // after any specific message.
                                if (languageMerch == LANGUAGE_ENG)
                                    lineToAdd = "TRANSACTION NOT COMPLETED";
                                else if (languageMerch == LANGUAGE_FRW)
                                    lineToAdd = "TRANSACTION NON COMPLETEE";

                                localtests = 0;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                    lineToAdd = "TRANSACTION NOT COMPLETED";
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                    lineToAdd = "TRANSACTION NON COMPLETEE";

                                localtests = 0;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                lineToAdd = "";
                                financialItems = true;
                            }
                        }

                        // Only entry modes F and G add a chip notice, on all three receipts, after
                        // their own blank lines on the full copies.
                        if (entryMode == "F")
                        {
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);

                            // 2: Swiped Chip EMV    (F En moneris) // voir DE014 position 4 dans RENLAREX
                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "CHIP CARD SWIPED";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "CARTE A PUCE GLISSEE";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "CHIP CARD SWIPED";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "CARTE A PUCE GLISSEE";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }
                        else if (entryMode == "G")
                        {
                            // 3: Swiped Chip Non-EMV (G En moneris) // voir DE014 position 4 dans RENLAREX
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);

                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "CHIP CARD KEYED";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "CARTE A PUCE TAPEE";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "CHIP CARD KEYED";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "CARTE A PUCE TAPEE";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }

                        // The banner is shown only when a positive partial amount was found and
                        // status 540 did not clear the flag.
                        if (partialApproval)
                        {
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);

                            if (languageMerch == LANGUAGE_ENG)
                                lineToAdd = "TRANSACTION PARTIALLY APPROVED";
                            else if (languageMerch == LANGUAGE_FRW)
                                lineToAdd = "AUTORISATION PARTIELLE DE LA TRANSACTION";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            // The merchant line counter is increased here without appending a
                            // line, so the merchant copy's LineCount includes this extra step.
                            iLineMerchant++;
                            if (iCustomerLanguage == LANGUAGE_ENG)
                                lineToAdd = "TRANSACTION PARTIALLY APPROVED";
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                                lineToAdd = "AUTORISATION PARTIELLE DE LA TRANSACTION";
                            localtests = 0;
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                            financialItems = true;

                        }



                        // When a CVM indicator is present, it alone decides the verification
                        // lines. The status-based rules in the else branch apply only when the
                        // indicator is missing.
                        if (mValues.ContainsKey(SPSI_Moneris.CVM_INDICATOR))
                        {
                            // The indicator is compared as text against the string forms of the
                            // CUSTOMER_VERIFICATION_METHOD constants. The PIN-and-signature value
                            // matches both this test and the signature test below.
                            if (mValues[SPSI_Moneris.CVM_INDICATOR] == Convert.ToString(CUSTOMER_VERIFICATION_METHOD_PIN) || mValues[SPSI_Moneris.CVM_INDICATOR] == Convert.ToString(CUSTOMER_VERIFICATION_METHOD_PIN_AND_SIGNATURE))
                            {

                                BlankLine(ref lineMerchant, ref iLineMerchant);
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    lineToAdd = "VERIFIED BY PIN";
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    lineToAdd = "VERIFIE PAR NIP";
                                }
                                localtests = 0;
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                financialItems = true;

                            }

                            // Every signature case except one puts the cardholder signature line
                            // on the merchant copy.
                            if (mValues[SPSI_Moneris.CVM_INDICATOR] == Convert.ToString(CUSTOMER_VERIFICATION_METHOD_SIG) || mValues[SPSI_Moneris.CVM_INDICATOR] == Convert.ToString(CUSTOMER_VERIFICATION_METHOD_PIN_AND_SIGNATURE))
                            {
                                // The exception is a DISCOVER card with transaction type 4 or 11.
                                // There the line goes on the cardholder and shortened receipts and
                                // is labelled as the merchant's signature.
                                if ((cardFlashType == "DISCOVER") && ((typeOfTrans == 4) || (typeOfTrans == 11)))
                                {
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    BlankLine(ref lineShortened, ref iLineShortened);

                                    localtests = 0;
                                    lineToAdd = "X_____________________________________ ";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "MERCHANT SIGNATURE";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "SIGNATURE DU MARCHAND";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;
                                }
                                else
                                {
                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineMerchant, ref iLineMerchant);

                                    localtests = 0;
                                    lineToAdd = "X_____________________________________ ";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                    financialItems = true;
                                }

                            }

                            // A no-signature indicator adds the notice to the merchant copy only.
                            if (mValues[SPSI_Moneris.CVM_INDICATOR] == Convert.ToString(CUSTOMER_VERIFICATION_METHOD_NO_SIG))
                            {

                                BlankLine(ref lineMerchant, ref iLineMerchant);

                                localtests = 0;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    lineToAdd = "NO SIGNATURE REQUIRED";
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    lineToAdd = "SIGNATURE NON REQUISE";
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            }
                        }
                        else if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "00" || mValues[SPSI_Moneris.TRANSACTION_STATUS] == "01")
                        {
                            // Outside entry modes H and T, a signature line is added to the
                            // merchant copy for every card except INTERAC. MASTERCARD and DISCOVER
                            // also skip it when the transaction type is 3, 5 or 30.
                            if (!(entryMode == "H" || entryMode == "T"))
                            {
                                if (!(cardFlashType == "MASTERCARD" || cardFlashType == "INTERAC" || cardFlashType == "FLASH" || cardFlashType == "DISCOVER")
                                    || (cardFlashType == "MASTERCARD" && typeOfTrans != 3 && typeOfTrans != 5 && typeOfTrans != 30)
                                    || (cardFlashType == "DISCOVER" && typeOfTrans != 3 && typeOfTrans != 5 && typeOfTrans != 30))
                                {
                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineMerchant, ref iLineMerchant);

                                    localtests = 0;
                                    lineToAdd = "X_____________________________________ ";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    financialItems = true;

                                }

                                // A DISCOVER card with transaction type 3 or 5 instead gets a
                                // merchant signature line on the cardholder and shortened
                                // receipts.
                                if (cardFlashType == "DISCOVER" && (typeOfTrans == 3 || typeOfTrans == 5))
                                {
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    BlankLine(ref lineShortened, ref iLineShortened);

                                    localtests = 0;
                                    lineToAdd = "X_____________________________________ ";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                                    if (iCustomerLanguage == LANGUAGE_ENG)
                                        lineToAdd = "MERCHANT SIGNATURE";
                                    else if (iCustomerLanguage == LANGUAGE_FRW)
                                        lineToAdd = "SIGNATURE DU MARCHAND";
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;
                                }
                            }
                            else if (!(cardFlashType == "VISA" || cardFlashType == "AMEX") || (cardFlashType == "VISA" && typeOfTrans != 3) || (cardFlashType == "AMEX" && typeOfTrans != 3))
                            {
                                // This applies for entry modes H and T, unless the card is VISA or
                                // AMEX with transaction type 3. The notice goes on all three
                                // receipts.
                                BlankLine(ref lineMerchant, ref iLineMerchant);
                                BlankLine(ref lineCustomer, ref iLineCustomer);

                                localtests = 0;
                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    lineToAdd = "NO SIGNATURE REQUIRED";
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    lineToAdd = "SIGNATURE NON REQUISE";
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "NO SIGNATURE REQUIRED";
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "SIGNATURE NON REQUISE";
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);

                            }
                            else
                            {

                                // For a VISA or AMEX card with type 3 in entry mode H or T, the
                                // merchant copy gets a signature line instead.
                                BlankLine(ref lineMerchant, ref iLineMerchant);
                                BlankLine(ref lineMerchant, ref iLineMerchant);

                                localtests = 0;
                                lineToAdd = "X_____________________________________ ";
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                financialItems = true;
                            }
                        }

                            // The EMV block runs for every reply. The label blank lines are added
                            // when it is non-empty, and each later EMV item adds them only if none
                            // were added yet.
                            if (mValues.ContainsKey(SPSI_Moneris.EMV_APPLICATION_LABEL))
                            {
                                lineToAdd = mValues[SPSI_Moneris.EMV_APPLICATION_LABEL];
                                if (lineToAdd != "")
                                {
                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    BlankLine(ref lineCustomer, ref iLineCustomer);
                                    gotLineItem = true;

                                    localtests = 0;
                                    lineToAdd = mValues[SPSI_Moneris.EMV_APPLICATION_LABEL];
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;

                                }
                            }

                            if (mValues.ContainsKey(SPSI_Moneris.EMV_APPLICATION_PREFERRED_NAME))
                            {
                                lineToAdd = mValues[SPSI_Moneris.EMV_APPLICATION_PREFERRED_NAME];
                                if (lineToAdd != "")
                                {
                                    // gotLineItem ensures the separating blank lines appear once,
                                    // before whichever EMV item is printed first.
                                    if (!gotLineItem)
                                    {
                                        BlankLine(ref lineMerchant, ref iLineMerchant);
                                        BlankLine(ref lineCustomer, ref iLineCustomer);
                                        gotLineItem = true;
                                    }

                                    localtests = 0;
                                    lineToAdd = mValues[SPSI_Moneris.EMV_APPLICATION_PREFERRED_NAME];
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;

                                }
                            }

                            if (mValues.ContainsKey(SPSI_Moneris.EMV_AID))
                            {
                                localtests = 0;
                                lineToAdd = mValues[SPSI_Moneris.EMV_AID];
                                if (lineToAdd != "")
                                {
                                    if (!gotLineItem)
                                    {
                                        BlankLine(ref lineMerchant, ref iLineMerchant);
                                        BlankLine(ref lineCustomer, ref iLineCustomer);
                                        gotLineItem = true;
                                    }
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;

                                }
                            }

                            // The first verification-result value is skipped when it is empty or
                            // all ten characters are zero. When printed, the status value from
                            // EMV_TSI_1ST_GENERATE is appended after a space.
                            if (mValues.ContainsKey(SPSI_Moneris.EMV_TVR_1ST_GENERATE))
                            {
                                localtests = 0;
                                lineToAdd = mValues[SPSI_Moneris.EMV_TVR_1ST_GENERATE];
                                if (lineToAdd != "0000000000" && lineToAdd != "")
                                {
                                    if (!gotLineItem)
                                    {
                                        BlankLine(ref lineMerchant, ref iLineMerchant);
                                        BlankLine(ref lineCustomer, ref iLineCustomer);
                                        gotLineItem = true;
                                    }

                                    if (mValues.ContainsKey(SPSI_Moneris.EMV_TSI_1ST_GENERATE))
                                    {
                                        localtests = 0;
                                        lineToAdd = lineToAdd + " " + mValues[SPSI_Moneris.EMV_TSI_1ST_GENERATE];
                                    }
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                                    AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                                    financialItems = true;

                                }
                            }

                            // The device type line goes on the merchant copy only. Both language
                            // branches produce the same text, and the line is skipped if the
                            // language matches neither constant.
                            if (mValues.ContainsKey(SPSI_Moneris.DEVICE_TYPE_INDICATOR))
                            {
                                localtests = 0;
                                lineToAdd = "";
                                if (mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR] != "")
                                {
                                    if (!gotLineItem)
                                    {
                                        BlankLine(ref lineMerchant, ref iLineMerchant);
                                        BlankLine(ref lineCustomer, ref iLineCustomer);
                                        gotLineItem = true;
                                    }
                                    // A value longer than five characters that already starts with
                                    // "FF/DT" is printed unchanged. Anything else, including any
                                    // value of five characters or fewer, gets "FF/DT " in front.
                                    if (mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR].Length > 5)
                                    {
                                        if (mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR].Substring(0, 5) != "FF/DT")
                                        {
                                            if (languageMerch == LANGUAGE_ENG)
                                            {
                                                lineToAdd = "FF/DT " + mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                            }
                                            else if (languageMerch == LANGUAGE_FRW)
                                            {
                                                lineToAdd = "FF/DT " + mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                            }
                                        }
                                        else
                                        {
                                            // add do not modify
                                            if (languageMerch == LANGUAGE_ENG)
                                            {
                                                lineToAdd = mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                            }
                                            else if (languageMerch == LANGUAGE_FRW)
                                            {
                                                lineToAdd = mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (languageMerch == LANGUAGE_ENG)
                                        {
                                            lineToAdd = "FF/DT " + mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                        }
                                        else if (languageMerch == LANGUAGE_FRW)
                                        {
                                            lineToAdd = "FF/DT " + mValues[SPSI_Moneris.DEVICE_TYPE_INDICATOR];
                                        }
                                    }
                                }
                                if (lineToAdd != "")
                                {
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                    AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                    financialItems = true;
                                }
                            }
                            // All four agreement texts are added to the merchant copy only, and
                            // none of them for INTERAC cards. A blank line precedes the first one
                            // only when AGREEMENT1 is present.
                            if (cardFlashType != "INTERAC")
                            {
                                if (mValues.ContainsKey(SPSI_Moneris.AGREEMENT1) && mValues[SPSI_Moneris.AGREEMENT1] != "")
                                {
                                    BlankLine(ref lineMerchant, ref iLineMerchant);
                                    localtests = 0;
                                    lineToAdd = mValues[SPSI_Moneris.AGREEMENT1] ?? "";
                                    // A trailing "000" is cut off, so "TEXT000" prints as "TEXT".
                                    // A value of one or two characters makes Substring throw, and
                                    // the catch empties all receipts.
                                    if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                                    {
                                        lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                                    }
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                                }

                                if (mValues.ContainsKey(SPSI_Moneris.AGREEMENT2) && mValues[SPSI_Moneris.AGREEMENT2] != "")
                                {
                                    localtests = 0;
                                    lineToAdd = mValues[SPSI_Moneris.AGREEMENT2] ?? "";
                                    if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                                    {
                                        lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                                    }
                                    lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                                }

                            if (mValues.ContainsKey(SPSI_Moneris.AGREEMENT3) && mValues[SPSI_Moneris.AGREEMENT3] != "")
                            {
                                localtests = 0;
                                lineToAdd = mValues[SPSI_Moneris.AGREEMENT3] ?? "";
                                if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                                {
                                    lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            }

                            if (mValues.ContainsKey(SPSI_Moneris.AGREEMENT4) && mValues[SPSI_Moneris.AGREEMENT4] != "")
                            {
                                localtests = 0;
                                lineToAdd = mValues[SPSI_Moneris.AGREEMENT4] ?? "";
                                if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                                {
                                    lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);
                            }
                        }

                        // Retention statements go on the cardholder and shortened receipts. A
                        // blank line precedes them only when the first statement is present, and
                        // the same trailing-"000" trimming applies.
                        if (mValues.ContainsKey(SPSI_Moneris.RETENTION_STATEMENT1) && mValues[SPSI_Moneris.RETENTION_STATEMENT1] != "")
                        {
                            BlankLine(ref lineCustomer, ref iLineCustomer);
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.RETENTION_STATEMENT1] ?? "";
                            if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                            {
                                lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                        }

                        if (mValues.ContainsKey(SPSI_Moneris.RETENTION_STATEMENT2) && mValues[SPSI_Moneris.RETENTION_STATEMENT2] != "")
                        {
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.RETENTION_STATEMENT2] ?? "";
                            if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                            {
                                lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                        }

                        if (mValues.ContainsKey(SPSI_Moneris.RETENTION_STATEMENT3) && mValues[SPSI_Moneris.RETENTION_STATEMENT3] != "")
                        {
                            localtests = 0;
                            lineToAdd = mValues[SPSI_Moneris.RETENTION_STATEMENT3] ?? "";
                            if (lineToAdd.Substring((lineToAdd.Length - 3), 3) == "000")
                            {
                                lineToAdd = lineToAdd.Substring(0, lineToAdd.Length - 3);
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);
                            AddLineToTicket(ref lineShortened, ref iLineShortened, ref localtests, ref lineToAdd);
                        }


                        // Without any financial content, all three outputs are cleared, so a reply
                        // that only carried a title or header prints nothing.
                        if (financialItems)
                        {
                            // An invoice number of zero is treated as absent. The customer line is
                            // appended before the merchant one, but each goes into its own buffer.
                            if (noCheck != 0)
                            {
                                BlankLine(ref lineMerchant, ref iLineMerchant);
                                BlankLine(ref lineCustomer, ref iLineCustomer);
                                localtests = 0;
                                if (iCustomerLanguage == LANGUAGE_ENG)
                                {
                                    lineToAdd = "INVOICE#: " + noCheck.ToString();
                                }
                                else if (iCustomerLanguage == LANGUAGE_FRW)
                                {
                                    lineToAdd = "FACTURE#: " + noCheck.ToString();
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);

                                if (languageMerch == LANGUAGE_ENG)
                                {
                                    lineToAdd = "INVOICE#: " + noCheck.ToString();
                                }
                                else if (languageMerch == LANGUAGE_FRW)
                                {
                                    lineToAdd = "FACTURE#: " + noCheck.ToString();
                                }
                                lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40);
                                AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            }

                            // Footers name the copy: "MERCHANT COPY" on the merchant receipt and
                            // "CARDHOLDER COPY" on the cardholder receipt. The shortened receipt
                            // only gets a blank line, since its title already names the cardholder
                            // copy.
                            BlankLine(ref lineMerchant, ref iLineMerchant);
                            BlankLine(ref lineCustomer, ref iLineCustomer);
                            BlankLine(ref lineShortened, ref iLineShortened);

                            localtests = 0;
                            if (languageMerch == LANGUAGE_ENG)
                            {
                                lineToAdd = "MERCHANT COPY";
                            }
                            else if (languageMerch == LANGUAGE_FRW)
                            {
                                lineToAdd = "COPIE DU MARCHAND";
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineMerchant, ref iLineMerchant, ref localtests, ref lineToAdd);

                            localtests = 0;
                            if (iCustomerLanguage == LANGUAGE_ENG)
                            {
                                lineToAdd = "CARDHOLDER COPY";
                            }
                            else if (iCustomerLanguage == LANGUAGE_FRW)
                            {
                                lineToAdd = "COPIE DU CLIENT";
                            }
                            lineToAdd = TextWithSpaceAtTheEnd(lineToAdd, 40, true);
                            AddLineToTicket(ref lineCustomer, ref iLineCustomer, ref localtests, ref lineToAdd);

                            // The last character left by the line helpers is removed before
                            // wrapping. The result has the form { "LineCount": n, "Lines": [...]
                            // }, with n taken from the matching counter.
                            lineMerchant = lineMerchant.Substring(0, lineMerchant.Length - 1);
                            // add delimiter }
                            lineMerchant = "{ \"LineCount\": " + iLineMerchant.ToString() + ", \"Lines\": [" + lineMerchant + "] }";
                            lineCustomer = lineCustomer.Substring(0, lineCustomer.Length - 1);
                            // add delimiter }
                            lineCustomer = "{ \"LineCount\": " + iLineCustomer.ToString() + ", \"Lines\": [" + lineCustomer + "] }";

                            lineShortened = lineShortened.Substring(0, lineShortened.Length - 1);
                            // add delimiter }
                            lineShortened = "{ \"LineCount\": " + iLineShortened.ToString() + ", \"Lines\": [" + lineShortened + "] }";

                        }
                        else
                        {
                            // Empty strings signal that there is nothing to print for this
                            // transaction.
                            lineCustomer = "";
                            lineMerchant = "";
                            lineShortened = "";
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception in the steps above, such as a short date or a non-numeric
                        // amount, is logged to activeLogPath, and all three receipts are cleared
                        // rather than returned partly built.
                        LogToFile("Erreur: " + e.ToString(),activeLogPath);
                        lineCustomer = "";
                        lineMerchant = "";
                        lineShortened = "";
                    }

                    // The out parameters are assigned after the try/catch, so the caller always
                    // receives either all three wrapped receipts or three empty strings.
                    receiptCustomer = lineCustomer;
                    receiptMerchant = lineMerchant;
                    receiptShort = lineShortened;

        }
        #endregion ---- End of Receipts


    }
}
