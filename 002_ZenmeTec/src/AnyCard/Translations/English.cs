/*
 * English receipt strings held as compile-time constants, so their values are copied into the code
 * that uses them when it is compiled. TXT_ members are transaction titles and the reloadable flag
 * words. LBL_ members end in a colon and a space so that a value can follow directly: LBL_BALANCE
 * + "12.00" prints "BALANCE: 12.00". The French class declares the same member names.
 */
namespace ZenmeTec.AnyCard.Translations;

public static class English
{
  public const string TXT_BALANCE = "Balance";
  public const string TXT_REDEEM = "Redeem";
  public const string TXT_REFUND = "Refund";
  public const string TXT_RELOAD = "Reload";
  public const string TXT_ACTIVATE = "Activate";
  public const string TXT_DEACTIVATE = "Deactivate";
  public const string TXT_REVERSE = "Reverse";
  public const string TXT_REVERSE_REDEEM = "Reverse redeem";
  public const string TXT_REVERSE_REFUND = "Reverse refund";
  public const string TXT_REVERSE_RELOAD = "Reverse reload";
  public const string TXT_REVERSE_ACTIVATE = "Reverse activate";
  public const string TXT_REVERSE_DEACTIVATE = "Reverse deactivate";
  public const string TXT_RELOADABLE = "RELOADABLE";
  public const string TXT_NOTRELOADABLE = "NOT RELOADABLE";
  public const string LBL_DATE_TIME = "DATE/TIME: ";
  public const string LBL_NO_INVOICE = "INVOICE #: ";
  public const string LBL_CARD = "CARD: ";
  public const string LBL_TRANSACTION = "TRANSACTION: ";
  public const string LBL_BALANCE = "BALANCE: ";
}
