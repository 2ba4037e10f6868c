/*
 * English text for this provider, held as constants. MSG_ members are whole error messages. TXT_
 * members without a trailing colon are headings and operation titles. Those ending in a colon and
 * a space are prefixes set before a value: TXT_POINTS_EARNED + "120" reads "POINTS EARNED: 120".
 * Francais declares the same names plus one more, so a constant read from one class can be read
 * from the other, except where noted below.
 */
namespace ZenmeTec.DataCandy;

public static class English
{
    /// <summary>
    /// The first two messages are the same words as in WinWinEnglish, but the classes are separate,
    /// so editing one leaves the other unchanged.
    /// </summary>
    public const string MSG_MEMBER_NOT_FOUND = "MEMBER NOT FOUND";
    public const string MSG_NO_COUPONS_AVAILABLE = "NO COUPONS AVAILABLE";
    public const string MSG_NO_AMOUNT_AVAILABLE = "NO AMOUNT AVAILABLE";
    public const string MSG_CONNECTION_ERROR = "CONNECTION ERROR";
    public const string MSG_BAD_CARD_TYPE = "BAD CARD TYPE";
    public const string TXT_CARD_INFO = "CARD INFO";
    public const string TXT_AVAILABLE_REWARDS = "AVAILABLE REWARDS";
    public const string TXT_REWARDS_PROGRESS = "REWARDS PROGRESS";
    public const string TXT_POINTS_DETAIL = "POINTS DETAIL";
    public const string TXT_POINTS_ACCUMULATION = "POINTS ACCUMULATION";
    public const string TXT_POINTS_REDEMPTION = "POINTS REDEMPTION";
    /// <summary>
    /// The incomplete-profile notice is split over TXT_NO_REDDEEM1 and TXT_NO_REDDEEM2. Francais
    /// splits it over three constants, and TXT_NO_REDDEEM3 has no English counterpart.
    /// </summary>
    public const string TXT_NO_REDDEEM1 = "Incomplete profile:";
    public const string TXT_NO_REDDEEM2 = "cannot redeem points and/or rewards.";
    public const string TXT_NO_REWARDS_AVAILABLE = "NO REWARDS AVAILABLE";
    public const string TXT_NO_PROGRESS_AVAILABLE = "NO PROGRESS AVAILABLE";
    public const string TXT_CARD_ACTIVATION = "CARD ACTIVATION";
    public const string TXT_CARD_INCREMENT = "CARD INCREMENT";
    public const string TXT_CARD_REDEMPTION = "CARD REDEMPTION";
    /// <summary>
    /// TXT_CANCEL_TRANSACTION is the bare word CANCEL, while the specific cancel titles below put
    /// CANCEL after the operation, as in ACTIVATION CANCEL.
    /// </summary>
    public const string TXT_CANCEL_TRANSACTION = "CANCEL";
    public const string TXT_CARD_BALANCE = "CARD BALANCE";
    public const string TXT_EMPTY_A_CARD = "EMPTY A CARD";
    public const string TXT_CANCEL_ACTIVATION = "ACTIVATION CANCEL";
    public const string TXT_CANCEL_INCREMENT = "INCREMENT CANCEL";
    public const string TXT_CANCEL_REDEMPTION = "REDEMPTION CANCEL";
    public const string TXT_CREDIT_NOTE = "CREDIT NOTE";
    public const string TXT_REWARD_REDEMPTION = "REWARD REDEMPTION";
    public const string TXT_CANCEL_REWARD_REDEMPTION = "REWARD REDEMPTION CANCEL";
    public const string TXT_CANCEL_ACCUMULATION = "ACCUMULATION CANCEL";
    public const string TXT_CARD_REFUND = "CARD REFUND";
    public const string TXT_DATE_TIME = "DATE/TIME: ";
    public const string TXT_LOYALTY_CARD = "LOYALTY CARD: ";
    public const string TXT_POINTS_TOTAL = "TOTAL POINTS: ";
    public const string TXT_POINTS_VALUE = "TOTAL AMOUNT: ";
    public const string TXT_POINTS_AVAILABLE = "POINTS AVAILABLE: ";
    public const string TXT_POINTS_AVAILABLE_VALUE = "AVAILABLE AMOUNT: ";
    /// <summary>
    /// Lowercase, unlike the other prefixes, though it ends in a colon and a space like them.
    /// </summary>
    public const string TXT_EXPIRY = "expiry: ";
    public const string TXT_PROGRESS = "PROGRESS: ";
    public const string TXT_NAME = "NAME: ";
    public const string TXT_WORKSTATION = "WORKSTATION: ";
    public const string TXT_CLERK = "CLERK: ";
    public const string TXT_NO_CONFIRMATION = "CONFIRMATION #: ";
    public const string TXT_NO_INVOICE = "INVOICE #: ";
    public const string TXT_TRANSACTION_AMOUNT = "TRANSACTION AMOUNT: ";
    public const string TXT_POINTS_EARNED = "POINTS EARNED: ";
    public const string TXT_POINTS_REDEEMED = "POINTS REDEEMED: ";
    public const string TXT_POINTS_REDEEMED_VALUE = "AMOUNT REDEEMED: ";
    public const string TXT_PORTION_PROMO_POINTS = "PORTION OF PROMO POINTS: ";
    public const string TXT_POINTS_EARNED_VALUE = "POINTS EARNED VALUE: ";
    public const string TXT_GIFT_CARD = "GIFT CARD: ";
    public const string TXT_PROMO_CARD = "PROMO CARD: ";
    public const string TXT_AMOUNT = "AMOUNT: ";
    public const string TXT_DESCRIPTION = "DESCRIPTION: ";
    public const string TXT_CODE = "CODE: ";
}
