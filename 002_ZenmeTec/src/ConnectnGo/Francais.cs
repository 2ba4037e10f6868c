/*
 * French receipt and screen text with the same member names as English, so a caller can switch
 * classes by language and keep the field name. These values contain accented capitals such as É,
 * while the English values are plain ASCII. The line-prefix members keep the trailing colon and
 * space. TXT_TOTAL is the same text in both languages.
 */
namespace ZenmeTec.ConnectnGo;

public static class Francais
{
  public const string TXT_CARD_INFO = "INFO CARTE";
  public const string TXT_BALANCE = "SOLDE";
  public const string TXT_QTY = "QTÉ";
  public const string TXT_BENEFITS = "BÉNÉFICES";
  public const string TXT_NO_BENEFIT_AVAILABLE = "AUCUN BÉNÉFICE DISPONIBLE";
  public const string TXT_PREPURCHASED_ITEMS = "ITEMS PRÉ-ACHETÉS";
  public const string TXT_NO_PREPURCHASED_ITEM_AVAILABLE = "AUCUN ITEM PRÉ-ACHETÉ DISPONIBLE";
  public const string TXT_REDEEM_GIFT = "ÉCHANGE CADEAU";
  public const string TXT_CANCEL_GIFT = "ANNULATION CADEAU";
  public const string TXT_REFUND_GIFT = "REMBOURSEMENT CADEAU";
  public const string TXT_REDEEM_CASHLESS = "ÉCHANGE SANS ESPÈCES";
  /// <summary>
  /// Shortened to "ANNUL." while the other cancel titles spell out ANNULATION.
  /// </summary>
  public const string TXT_CANCEL_REDEEM_CASHLESS = "ANNUL. ÉCHANGE SANS ESPÈCES";
  public const string TXT_REDEEM_PREPURCHASED_ITEM = "ÉCHANGE ITEM PRÉ-ACHETÉ";
  public const string TXT_CANCEL_PREPURCHASED_ITEM = "ANNULATION ITEM PRÉ-ACHETÉ";
  public const string TXT_CUSTOMER_COPY = "COPIE CLIENT";
  public const string TXT_MERCHANT_COPY = "COPIE MARCHAND";
  public const string TXT_UNLIMITED = "ILLIMITÉE";
  public const string TXT_DATE_TIME = "DATE/HEURE: ";
  public const string TXT_TRANSACTION_ID = "NO TRANSACTION: ";
  public const string TXT_INVOICE_NUM = "FACTURE #: ";
  public const string TXT_AMOUNT = "MONTANT: ";
  public const string TXT_TOTAL = "TOTAL: ";
  public const string TXT_TIP = "POURBOIRE: ";
}
