/*
 * Builds the text requests sent to a pinpad. Each public static builder takes an EFTValues record
 * and returns one string of alternating keys and values joined by carets, with the body's length
 * in front as at least five zero-padded digits. Every request carries date, time, VERSION, POS
 * version and grace-period fields, and each builder adds the fields its transaction kind needs,
 * such as amounts, invoice, reference number or token. All builders share the static dt timestamp.
 * Most overwrite it with the current time, but the retry and report/reprint builders reuse
 * whatever an earlier call left there. Builders catch failures during assembly and return null in
 * place of a message, so callers must test the result for null.
 */
using System;
using System.CodeDom;
using EFT_LORDATIX.Models;
using NLog;
using EFT_LORDATIX;
using EFT_LORDATIX.License;
using System.Collections.Generic;



namespace EFT_RENLAREX
{
    /// <summary>
    /// Holds only static builders plus one instance helper. Every builder returns a complete
    /// length-prefixed string or null, and none of them sends anything itself.
    /// </summary>
    class GeneratePinpadMessage
    {
        /// <summary>
        /// One NLog logger shared by all builders. Each builder logs the finished message in full,
        /// and the catch blocks log only the exception's message text, not its stack trace.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
 

        // 0x02 is the STX
        private static String STX = "\u0002";
        // 0x03 is the ETX
        private static String ETX = "\u0003";

        /// <summary>
        /// Separator placed between every key and its value and between consecutive pairs. A value
        /// that itself contains a caret would shift every later key/value pairing in the body.
        /// </summary>
        private static String CARET = "^";
        /// <summary>
        /// Timestamp shared by all builders and kept between calls. Most builders overwrite it with
        /// DateTime.Now before formatting. buildPinpadRetryRequest and buildPinpadRequest keep
        /// whatever value an earlier call stored, so their TRANS_DATE and TRANS_TIME repeat that
        /// earlier request's moment. Because the field is static, every caller in the process reads
        /// and writes the same value.
        /// </summary>
        static DateTime dt;

        /// <summary>
        /// Builds the sale request by concatenating strings directly instead of joining a list. The
        /// order is fixed by this expression: id, kind, base, tip and tax amounts, invoice, clerk,
        /// merchant, date, POS version and grace period. The optional tip-line pairs come next,
        /// then time and VERSION.
        /// </summary>
        public static String buildPinpadSaleRequest(EFTValues eft)
        {
            try
            {
                Logger.Info( "Generating pinpad sale request message");
                String msg=null;
                

                // Refreshes the shared timestamp, so the date here and the time appended further
                // down come from one reading and cannot straddle midnight differently. A retry
                // built afterwards reuses this value.
                dt = DateTime.Now;
                // Null fields such as a missing invoice concatenate as empty text, leaving nothing
                // between two carets rather than failing. Each amount goes out as whatever
                // EFTValues.DollarsToCents returns for it.
                msg = EFTValues.ID + CARET + eft.id + CARET +
                      EFTValues.TRANS_ID + CARET + "sale" + CARET +
                      EFTValues.BASE_AMT + CARET + EFTValues.DollarsToCents(eft.amt) + CARET +
                      EFTValues.TIP_AMT + CARET + EFTValues.DollarsToCents(eft.tipAmount) + CARET +
                      EFTValues.TAX_AMT + CARET + EFTValues.DollarsToCents(eft.taxAmount) + CARET +
                      EFTValues.INV_NUM + CARET + eft.invoice + CARET +
                      EFTValues.CLERK_ID + CARET + eft.employe + CARET +
                      EFTValues.MERCH_ID + CARET + eft.merchant + CARET +
                      EFTValues.TRANS_DATE + CARET + dt.ToString("MMddyy") + CARET +
                      EFTValues.POSVERS + CARET + eft.posVers + CARET +
                      EFTValues.GRACE_PERIOD + CARET + GracePeriod.getInstance().GetGracePeriodTimeRemaining();

                // For mapped sales two more pairs go in before the time: SHOW_TIP_LINES with value
                // 1, and a second TIP_AMT pair with value 0. The TIP_AMT carrying eft.tipAmount is
                // already earlier in the body, so the message then holds TIP_AMT twice.
                if (eft.isMapped)
                {
                    msg = msg + CARET + EFTValues.SHOW_TIP_LINES + CARET + 1.ToString();
                    msg = msg + CARET + EFTValues.TIP_AMT + CARET + 0.ToString();
                }
                // Time and VERSION follow the optional pairs, so in a sale they are always the
                // last two fields. The list-based builders place them in the middle instead.
                msg = msg + CARET + EFTValues.TRANS_TIME + CARET + dt.ToString("HHmmss");
                // The VERSION value is the same literal in every builder, so changing it means
                // editing each builder separately.
                msg = msg + CARET + EFTValues.VERSION + CARET + "1.35.00";

                //calculate the length of the message
                int length = msg.Length;
                // Format "00000" pads to at least five digits, so a 42-character body gives
                // "00042". A body longer than 99999 characters gives six or more digits, which
                // widens the prefix.
                string messageLength = length.ToString("00000");

                // The prefix counts only the body, not its own five characters. The 42-character
                // body above becomes a 47-character message.
                msg = messageLength + msg;


                Logger.Info("Pinpad sale request message generated");
                Logger.Info( "Pinpad sale request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                // Any failure while building, such as eft being null, is logged by its message and
                // turned into a null return. Callers must check for null before sending.
                Logger.Error( "Error in generating pinpad sale request: "+ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the cancel request: kind, invoice, clerk, merchant, date, time, VERSION, POS
        /// version and grace period. It carries no id or amount pairs.
        /// </summary>
        public static String buildPinpadCancelRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad cancel request message");
                String msg = null;
             

                // Refreshes the shared timestamp. Both TRANS_DATE and TRANS_TIME below read this
                // one value.
                dt = DateTime.Now;

                // The list holds alternating keys and values, so its count stays even. string.Join
                // writes a null element such as a missing invoice as an empty string, so the pair
                // remains with an empty value.
                var cancelParams = new List<string>
                {
                    EFTValues.TRANS_ID, "cancel",
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                // string.Join puts carets only between elements, giving key^value^key^value with
                // no leading or trailing caret.
                msg = string.Join(CARET, cancelParams.ToArray());

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                // Same length-prefix scheme as the sale request: the body's length as at least
                // five zero-padded digits, then the body.
                msg = messageLength + msg;


                Logger.Info("Pinpad cancel request message generated");
                Logger.Info("Pinpad cancel request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                // Logs the exception message and returns null, so the caller receives no partial
                // message.
                Logger.Error("Error in generating pinpad sale request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a voidsale request from the id, invoice and REF_NO together with the base amount.
        /// The optional force flag, false by default, appends a FORCE pair with value 1.
        /// </summary>
        public static String buildPinpadVoidSaleRequest(EFTValues eft, bool force=false)
        {
            try
            {
                Logger.Info("Generating pinpad voidsale request message");
                String msg = null;

                dt = DateTime.Now;
                var voidSaleParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "voidsale",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                // PAYMENT_TYPE_USED is sent only when the field holds text. When it is null or
                // empty the pair is left out entirely rather than sent with an empty value.
                if (!string.IsNullOrEmpty(eft.paymentTypeUsed))
                {
                    voidSaleParams.Add(EFTValues.PAYMENT_TYPE_USED);
                    voidSaleParams.Add(eft.paymentTypeUsed);
                }

                // FORCE goes last, after any PAYMENT_TYPE_USED pair. Without the flag the pair is
                // absent rather than sent as 0.
                if (force)
                {
                    voidSaleParams.Add(EFTValues.FORCE);
                    voidSaleParams.Add("1");
                }

                // Joining after the optional additions keeps those pairs at the end of the body,
                // after the grace period.
                msg = string.Join(CARET, voidSaleParams.ToArray());

                //calculate the length of the message
                var length1 = msg.Length;
                var messageLength = length1.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad voidsale request message generated");
                Logger.Info("Pinpad voidsale request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad voidsale request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a voidreturn request with the same fields and order as voidsale, including the
        /// optional PAYMENT_TYPE_USED pair. It has no force option.
        /// </summary>
        public static String buildPinpadVoidReturnRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad voidreturn request message");
                String msg = null;
               
                dt = DateTime.Now;
                var voidReturnParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "voidreturn",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                if (!string.IsNullOrEmpty(eft.paymentTypeUsed))
                {
                    voidReturnParams.Add(EFTValues.PAYMENT_TYPE_USED);
                    voidReturnParams.Add(eft.paymentTypeUsed);
                }

                msg = string.Join(CARET, voidReturnParams.ToArray());

                //calculate the length of the message
                var length1 = msg.Length;
                var messageLength = length1.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad voidreturn request message generated");
                Logger.Info("Pinpad voidreturn request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad voidreturn request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a voidfinalize request whose fields match voidreturn except for the kind value.
        /// </summary>
        public static String buildPinpadVoidFinalizeRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad voidfinalize request message");
                String msg = null;
              

                dt = DateTime.Now;

                var voidFinalizeParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "voidfinalize",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                if (!string.IsNullOrEmpty(eft.paymentTypeUsed))
                {
                    voidFinalizeParams.Add(EFTValues.PAYMENT_TYPE_USED);
                    voidFinalizeParams.Add(eft.paymentTypeUsed);
                }

                msg = string.Join(CARET, voidFinalizeParams.ToArray());

                //calculate the length of the message
                var length1 = msg.Length;
                var messageLength = length1.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad voidfinalize request message generated");
                Logger.Info("Pinpad voidfinalize request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad voidfinalize request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a voidpreauth request, or an adjustpreauth request when the record carries a
        /// token.
        /// </summary>
        public static String buildPinpadVoidPreauthRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad voidpreauth request message");
                String msg = null;
              

                dt = DateTime.Now;
                // A token counts only when it is non-null and at least one character long. This
                // one flag chooses both the kind value and whether TOKEN_DATA is appended, so the
                // two always agree.
                bool fromChipCards = eft.token != null && eft.token.Length > 0;

                // With no token the kind is "voidpreauth". With a token it becomes
                // "adjustpreauth", while the base amount and every other field stay the same.
                var voidPreauthParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, (!fromChipCards) ? "voidpreauth" : "adjustpreauth",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                if (!string.IsNullOrEmpty(eft.paymentTypeUsed))
                {
                    voidPreauthParams.Add(EFTValues.PAYMENT_TYPE_USED);
                    voidPreauthParams.Add(eft.paymentTypeUsed);
                }

                // TOKEN_DATA is appended after PAYMENT_TYPE_USED, so when both are present the
                // body ends with the payment type and then the token.
                if (fromChipCards)
                {
                    voidPreauthParams.Add(EFTValues.TOKEN_DATA);
                    voidPreauthParams.Add(eft.token);
                }

                msg = string.Join(CARET, voidPreauthParams.ToArray());

                //calculate the length of the message
                var length1 = msg.Length;
                var messageLength = length1.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad voidpreauth request message generated");
                Logger.Info("Pinpad voidpreauth request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad voidpreauth request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a refund request by direct concatenation. It sends id, base amount and invoice,
        /// but no REF_NO, tip or tax pairs.
        /// </summary>
        public static String buildPinpadRefundRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad refund request message");
                String msg = null;
               
                dt = DateTime.Now;
                // Time comes right after the date and before VERSION, the same order the
                // list-based builders use.
                msg = EFTValues.ID + CARET + eft.id + CARET +
                      EFTValues.TRANS_ID + CARET + "refund" + CARET +
                      EFTValues.BASE_AMT + CARET + EFTValues.DollarsToCents(eft.amt) + CARET +
                      EFTValues.INV_NUM + CARET + eft.invoice + CARET +
                      EFTValues.CLERK_ID + CARET + eft.employe + CARET +
                      EFTValues.MERCH_ID + CARET + eft.merchant + CARET +
                      EFTValues.TRANS_DATE + CARET + dt.ToString("MMddyy") + CARET +
                      EFTValues.TRANS_TIME + CARET + dt.ToString("HHmmss") + CARET +
                      EFTValues.VERSION + CARET + "1.35.00" + CARET +
                      EFTValues.POSVERS + CARET + eft.posVers + CARET +
                      EFTValues.GRACE_PERIOD + CARET + GracePeriod.getInstance().GetGracePeriodTimeRemaining();

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad refund request message generated");
                Logger.Info("Pinpad refund request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad refund request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a ping request with only the kind, the merchant and the common trailing fields,
        /// and no id, invoice or clerk.
        /// </summary>
        public static String buildPinpadPingRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad ping request message");
                String msg = null;
              
                dt = DateTime.Now;
                // Only merchant and posVers are read from eft, so other unset fields in the record
                // do not affect a ping.
                msg = EFTValues.TRANS_ID + CARET + "ping" + CARET +
                      EFTValues.MERCH_ID + CARET + eft.merchant + CARET +
                      EFTValues.TRANS_DATE + CARET + dt.ToString("MMddyy") + CARET +
                      EFTValues.TRANS_TIME + CARET + dt.ToString("HHmmss") + CARET +
                      EFTValues.VERSION + CARET + "1.35.00" + CARET +
                      EFTValues.POSVERS + CARET + eft.posVers + CARET +
                      EFTValues.GRACE_PERIOD + CARET + GracePeriod.getInstance().GetGracePeriodTimeRemaining();

                //calculate the length of the message
                int length = msg.Length;
                
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;

                Logger.Info("Pinpad ping request message generated");
                Logger.Info("Pinpad ping request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error( "Error in generating pinpad ping request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a summary request: kind, clerk, merchant, then the common date, time, VERSION,
        /// POS version and grace-period fields.
        /// </summary>
        public static String buildPinpadSummaryRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad summary request message");
                // These locals hide the class fields of the same names within this method and hold
                // the same characters. The message below is joined with the local CARET.
                String STX = ((char)2).ToString();
                String ETX = ((char)3).ToString();
                var CARET = "^";
                String msg = null;
                dt = DateTime.Now;
                msg = EFTValues.TRANS_ID + CARET + "summary" + CARET +
                      EFTValues.CLERK_ID + CARET + eft.employe + CARET +
                      EFTValues.MERCH_ID + CARET + eft.merchant + CARET +
                      EFTValues.TRANS_DATE + CARET + dt.ToString("MMddyy") + CARET +
                      EFTValues.TRANS_TIME + CARET + dt.ToString("HHmmss") + CARET +
                      EFTValues.VERSION + CARET + "1.35.00" + CARET+
                      EFTValues.POSVERS + CARET + eft.posVers + CARET +
                      EFTValues.GRACE_PERIOD + CARET + GracePeriod.getInstance().GetGracePeriodTimeRemaining();

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;

                Logger.Info("Pinpad ping request message generated");
                Logger.Info("Pinpad ping request: " + msg);

                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad ping request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a settlement request with the same fields and order as summary, differing only in
        /// the kind value.
        /// </summary>
        public static String buildPinpadSettlementRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad settlement request message");
                // Locals shadow the class fields just as in the summary builder, with identical
                // values.
                String STX = ((char)2).ToString();
                String ETX = ((char)3).ToString();
                var CARET = "^";
                String msg = null;
                
                dt = DateTime.Now;
                msg = EFTValues.TRANS_ID + CARET + "settlement" + CARET +
                      EFTValues.CLERK_ID + CARET + eft.employe + CARET +
                      EFTValues.MERCH_ID + CARET + eft.merchant + CARET +
                      EFTValues.TRANS_DATE + CARET + dt.ToString("MMddyy") + CARET +
                      EFTValues.TRANS_TIME + CARET + dt.ToString("HHmmss") + CARET +
                      EFTValues.VERSION + CARET + "1.35.00" + CARET+
                      EFTValues.POSVERS + CARET + eft.posVers + CARET +
                      EFTValues.GRACE_PERIOD + CARET + GracePeriod.getInstance().GetGracePeriodTimeRemaining();

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;

                Logger.Info("Pinpad ping request message generated");
                Logger.Info("Pinpad ping request: " + msg);

                
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad ping request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a preauth request. PREAUTH_GIFT is always present, written as "1" when
        /// eft.preauthgift is true and "0" otherwise, and sits between merchant and date.
        /// </summary>
        public static String buildPinpadPreAuthRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad preauth request message");
                String msg = null;

                dt = DateTime.Now;
                var preauthParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "preauth",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.PREAUTH_GIFT, eft.preauthgift ? "1" : "0",
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                msg = string.Join(CARET, preauthParams.ToArray());

                //calculate the length of the message
                var length = msg.Length;
                var messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad preauth request message generated");
                Logger.Info("Pinpad preauth request: " + msg);


                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad preauth request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a finalize request carrying id, invoice, REF_NO and base amount, with the tip
        /// amount placed after the time field.
        /// </summary>
        public static String buildPinpadFinalizeRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad finalize request message");
                String msg = null;
              

                dt = DateTime.Now;
                // Here the order is invoice, REF_NO, then base amount. In the void builders the
                // base amount comes before the invoice.
                var finalizeParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "finalize",
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.TIP_AMT, EFTValues.DollarsToCents(eft.tipAmount),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                msg = string.Join(CARET, finalizeParams.ToArray());

                //calculate the length of the message
                var length = msg.Length;
                var messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad finalize request message generated");
                Logger.Info("Pinpad finalize request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad finalize request: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Builds a tipadjust request with the finalize fields plus SURCHARGE_AMT as the very last
        /// pair, after the grace period.
        /// </summary>
        public static String buildPinpadTipAdjustRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad tipadjust request message");
                String msg = null;
                
                dt = DateTime.Now;
                // Base, tip and surcharge all pass through DollarsToCents, so all three amounts
                // use the same encoding.
                List<string> tipAdjustParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "tipadjust",
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.TIP_AMT, EFTValues.DollarsToCents(eft.tipAmount),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining(),
                    EFTValues.SURCHARGE_AMT, EFTValues.DollarsToCents(eft.surchargeAmount)

                };


                msg = string.Join(CARET, tipAdjustParams.ToArray());

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad tipadjust request message generated");
                Logger.Info("Pinpad tipadjust request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating tipadjust request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a closebatch request with only kind, clerk, merchant and the common trailing
        /// fields.
        /// </summary>
        public static String buildPinpadCloseBatchRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad tipadjust request message");
                String msg = null;
                
                dt = DateTime.Now;
                List<string> batchParams = new List<string>
                {
                    
                    EFTValues.TRANS_ID, "closebatch",
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                
                msg = string.Join(CARET, batchParams.ToArray());
                

                //calculate the length of the message
                int length = msg.Length;
                
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad closebatch request message generated");
                Logger.Info("Pinpad closebatch request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating closebatch request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds an adjustauth request. TOKEN_DATA is always included here, unlike in the
        /// voidpreauth builder. A null token is joined as an empty value, so the pair is still
        /// sent.
        /// </summary>
        public static String buildPinpadAdjustPreauthRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad adjustauth request message");
                String msg = null;
             
                dt = DateTime.Now;
                List<string> adjustAuthParams = new List<string>
                { 
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "adjustauth",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TOKEN_DATA, eft.token,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                   
                };

                msg = string.Join(CARET, adjustAuthParams.ToArray());
            

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad adjustauth request message generated");
                Logger.Info("Pinpad adjustauth request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                // This catch logs the failure at Info level rather than Error before returning
                // null, so filtering logs by Error will not show it.
                Logger.Info("Error in generating pinpad adjustpreauth request: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Builds an adjustfinalize request: the adjustauth fields, always including TOKEN_DATA,
        /// plus TIP_AMT after the time.
        /// </summary>
        public static String buildPinpadAdjustFinalizeRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad adjustfinalize request message");
                String msg = null;
             

                dt = DateTime.Now;
                var adjustFinalizeParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "adjustfinalize",
                    EFTValues.BASE_AMT, EFTValues.DollarsToCents(eft.amt),
                    EFTValues.INV_NUM, eft.invoice,
                    EFTValues.REF_NO, eft.refNo,
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TOKEN_DATA, eft.token,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.TIP_AMT, EFTValues.DollarsToCents(eft.tipAmount),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                msg = string.Join(CARET, adjustFinalizeParams.ToArray());
              

                //calculate the length of the message
                int length = msg.Length;
                string messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad adjustfinalize request message generated");
                Logger.Info("Pinpad adjustfinalize request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                // Also logs at Info level, then returns null.
                Logger.Info("Error in generating pinpad adjustfinalize request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a gettoken request carrying the id and merchant with the common trailing fields.
        /// It has no amount, invoice or clerk pairs.
        /// </summary>
        public static String buildPinpadGetTokenRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad gettoken request message");
                String msg = null;
               
                dt = DateTime.Now;
                var getTokenParams = new List<string>
                {
                    EFTValues.ID, eft.id,
                    EFTValues.TRANS_ID, "gettoken",
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                msg = string.Join(CARET, getTokenParams.ToArray());

                //calculate the length of the message
                var length = msg.Length;
                var messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad gettoken request message generated");
                Logger.Info("Pinpad gettoken request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                // Logged at Info level like the adjust builders, then null is returned.
                Logger.Info("Error in generating pinpad gettoken request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a retry request without refreshing the shared timestamp. If any builder ran
        /// before, the date and time are that builder's. Only when no builder has stored a time yet
        /// does it take the current time.
        /// </summary>
        public static String buildPinpadRetryRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad retry request message");
                String msg = null;
                
                // default(DateTime) is the static field's initial value, so this matches only
                // while no builder has stored a time yet.
                if (dt == default(DateTime))
                    dt = DateTime.Now;
                // The retry body has no id or amount pairs. From eft it reads only invoice, clerk,
                // merchant and POS version.
                var retryParams = new List<string>
                {
                    
                    EFTValues.TRANS_ID, "retry",
                    EFTValues.INV_NUM, eft.invoice,
               
                    EFTValues.CLERK_ID, eft.employe,
                    EFTValues.MERCH_ID, eft.merchant,
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                    
                };

                msg = string.Join(CARET, retryParams.ToArray());

                //calculate the length of the message
                var length = msg.Length;
                var messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info("Pinpad retry request message generated");
                Logger.Info("Pinpad retry request: " + msg);
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error("Error in generating pinpad retry request: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds report and reprint requests, chosen by eft.type. The common fields come first and
        /// TRANS_ID with the type-specific pairs are added after them, unlike the other builders
        /// where the kind sits near the start. Like retry, it reuses the shared timestamp when one
        /// is already set.
        /// </summary>
        public static String buildPinpadRequest(EFTValues eft)
        {
            try
            {
                Logger.Info("Generating pinpad request message: " + eft.type);
                String msg = null;
                if (dt == default(DateTime))
                    dt = DateTime.Now;
                var pinpadParams = new List<string>
                {
                    
                    EFTValues.TRANS_DATE, dt.ToString("MMddyy"),
                    EFTValues.TRANS_TIME, dt.ToString("HHmmss"),
                    EFTValues.VERSION, "1.35.00",
                    EFTValues.POSVERS, eft.posVers,
                    EFTValues.GRACE_PERIOD, GracePeriod.getInstance().GetGracePeriodTimeRemaining()
                };

                // Only "report" and "reprint" are accepted, matched case-sensitively. Any other
                // value, including null, reaches default and throws, and the catch turns that into
                // a null return.
                switch (eft.type)
                {
                    case "report":
                        pinpadParams.Add(EFTValues.TRANS_ID);
                        pinpadParams.Add("report");

                        // A ReportType other than the three listed adds no REPORT_TYPE pair. The
                        // request then carries only the TRANS_ID pair after the common fields.
                        switch (eft.ReportType)
                        {
                            case ReportType.DETAIL_REPORT:
                                pinpadParams.Add(EFTValues.REPORT_TYPE);
                                pinpadParams.Add("detail");
                                break;
                            case ReportType.SUMMARY_REPORT:
                                pinpadParams.Add(EFTValues.REPORT_TYPE);
                                pinpadParams.Add("summary");
                                break;
                            case ReportType.LAST_SETTLEMENT:
                                pinpadParams.Add(EFTValues.REPORT_TYPE);
                                pinpadParams.Add("last settlement");
                                break;
                        }

                        break;

                    case "reprint":
                        pinpadParams.Add(EFTValues.TRANS_ID);
                        pinpadParams.Add("reprint");

                        // An invoice reprint adds INV_NUM and a sequence reprint adds SEQUENCE
                        // after REPRINT_TYPE, while last-transaction needs no extra key. An
                        // unlisted ReprintType adds nothing after TRANS_ID.
                        switch (eft.ReprintType)
                        {
                            case ReprintType.LAST_TRANSACTION:
                                pinpadParams.Add(EFTValues.REPRINT_TYPE);
                                pinpadParams.Add("last transaction");
                                break;
                            case ReprintType.INVOICE:
                                pinpadParams.Add(EFTValues.REPRINT_TYPE);
                                pinpadParams.Add("invoice");
                                pinpadParams.Add(EFTValues.INV_NUM);
                                pinpadParams.Add(eft.invoice);
                                break;
                            case ReprintType.SEQUENCE:
                                pinpadParams.Add(EFTValues.REPRINT_TYPE);
                                pinpadParams.Add("sequence");
                                pinpadParams.Add(EFTValues.SEQUENCE);
                                pinpadParams.Add(eft.sequence);
                                break;
                        }

                        break;
                    default:
                        throw new Exception("Invalid transaction type: " + eft.type);
                }

                // Joining after the switch leaves TRANS_ID and the type pairs at the end of the
                // body.
                msg = string.Join(CARET, pinpadParams.ToArray());

                //calculate the length of the message
                var length = msg.Length;
                var messageLength = length.ToString("00000");

                msg = messageLength + msg;


                Logger.Info(String.Format("Pinpad {0} request message generated", eft.type));
                Logger.Info(String.Format("Pinpad {0} request: {1}", eft.type, msg));
                return msg;

            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Error in generating pinpad {0} request: {1}", eft.type, ex.Message));
                return null;
            }
        }


        /// <summary>
        /// XORs every byte of data into one check byte, a longitudinal redundancy check. For
        /// example, {0x41, 0x42} gives 0x41 ^ 0x42 = 0x03. An empty array gives 0, and so does a
        /// failure such as null data, so a result of 0 cannot tell these cases apart.
        /// </summary>
        private byte calculateLRC(byte[] data)
        {
            try
            {
                // Starts at zero because XOR with 0 leaves a byte unchanged, so a one-byte array
                // returns that byte.
                byte lrc = (byte)0;
                for (int i = 0; i < data.Length; i++)
                {
                    // XOR ignores byte order, so swapping two bytes gives the same check value,
                    // while any single changed bit flips the matching bit of the result.
                    lrc ^= data[i];
                }
                return lrc;
            }
            catch (Exception ex)
            {
                // Logs at Error level and returns 0 instead of rethrowing, so the caller continues
                // without an exception.
                Logger.Error( "Error in calculating lrc: " + ex.Message);
                return (byte)0;
            }
        }


    }

}
