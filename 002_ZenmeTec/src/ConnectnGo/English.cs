/*
 * English receipt and screen text as constants. Headings such as TXT_CARD_INFO and operation
 * titles such as TXT_REDEEM_CASHLESS are bare words. The last six members end in a colon and a
 * space and act as line prefixes: TXT_AMOUNT + "5.00" gives "AMOUNT: 5.00". TXT_CUSTOMER_COPY and
 * TXT_MERCHANT_COPY name the two receipt copies. Francais declares the same member names, so a
 * caller can switch classes by language.
 */
namespace ZenmeTec.ConnectnGo;

public static class English
{
  public const string TXT_CARD_INFO = "CARD INFO";
  public const string TXT_BALANCE = "BALANCE";
  public const string TXT_QTY = "QTY";
  public const string TXT_BENEFITS = "BENEFITS";
  public const string TXT_NO_BENEFIT_AVAILABLE = "NO BENEFIT AVAILABLE";
  public const string TXT_PREPURCHASED_ITEMS = "PRE-PURCHASED ITEMS";
  public const string TXT_NO_PREPURCHASED_ITEM_AVAILABLE = "NO PRE-PURCHASED ITEMS AVAILABLE";
  public const string TXT_REDEEM_GIFT = "REDEEM_GIFT";
  public const string TXT_CANCEL_GIFT = "CANCEL GIFT";
  public const string TXT_REFUND_GIFT = "REFUND GIFT";
  public const string TXT_REDEEM_CASHLESS = "REDEEM CASHLESS";
  public const string TXT_CANCEL_REDEEM_CASHLESS = "CANCEL CASHLESS";
  public const string TXT_REDEEM_PREPURCHASED_ITEM = "REDEEM PRE-PURCHASED ITEM";
  public const string TXT_CANCEL_PREPURCHASED_ITEM = "CANCEL PRE-PURCHASED ITEM";
  public const string TXT_CUSTOMER_COPY = "CUSTOMER COPY";
  public const string TXT_MERCHANT_COPY = "MERCHANT COPY";
  public const string TXT_UNLIMITED = "UNLIMITED";
  public const string TXT_DATE_TIME = "DATE/TIME: ";
  public const string TXT_TRANSACTION_ID = "TRANSACTION ID: ";
  public const string TXT_INVOICE_NUM = "INVOICE #: ";
  public const string TXT_AMOUNT = "AMOUNT: ";
  public const string TXT_TOTAL = "TOTAL: ";
  public const string TXT_TIP = "TIP: ";
}
