/*
 * French counterpart of English with the same member names, so a caller that branches on language
 * reads the same field in either class. Every TXT_ value except the two reloadable flags is the
 * same text as in English. The labels are translated, except LBL_TRANSACTION, which reads the same
 * in both languages. The labels keep the trailing colon and space.
 */
namespace ZenmeTec.AnyCard.Translations;

public static class French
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
  public const string TXT_RELOADABLE = "RECHARGEABLE";
  public const string TXT_NOTRELOADABLE = "NON-RECHARGEABLE";
  public const string LBL_DATE_TIME = "DATE/HEURE: ";
  public const string LBL_NO_INVOICE = "NO FACTURE: ";
  public const string LBL_CARD = "CARTE: ";
  public const string LBL_TRANSACTION = "TRANSACTION: ";
  public const string LBL_BALANCE = "SOLDE: ";
}
