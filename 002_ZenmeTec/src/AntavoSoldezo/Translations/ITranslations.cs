/*
 * Receipt text for one language, read through properties so that any language's implementation can
 * be passed to the response methods that take ITranslations. TXT_ members are section headings and
 * LBL_ members are field labels.
 */
namespace ZenmeTec.AntavoSoldezo.Translations;

public interface ITranslations
{
  string TXT_CARD_INFO { get; }

  string TXT_ACCUMULATION { get; }

  string TXT_REFUND { get; }

  string TXT_POINT_DETAIL { get; }

  string LBL_DATE_TIME { get; }

  string LBL_CARD_ID { get; }

  string LBL_TRANSACTION { get; }

  string LBL_TIER_ID { get; }

  string LBL_POINTS_EARNED { get; }

  string LBL_POINTS_BONUS_EARNED { get; }

  string LBL_POINTS_TOTAL_EARNED { get; }

  string LBL_POINTS_REDEEMED { get; }

  string LBL_POINTS_SPENDABLE { get; }

  string LBL_POINTS_SPENDABLE_VALUE { get; }
}
