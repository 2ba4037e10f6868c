/*
 * Collects the localized texts the legacy Freebees code reads as read-only string properties:
 * error message, field labels, transaction and result names, and balance labels. Each language
 * supplies its own implementation. Under the enabled nullable context these properties are
 * non-nullable, so implementations must return a string.
 */
#nullable enable
namespace ZenmeTec.FreebeesLegacy.Translations
{
    public interface ITranslations
    {
        string MSG_INVALIDRESPONSE { get; }
        string LBL_GIFTCARD_ID { get; }
        string LBL_POINTCARD_ID { get; }
        string LBL_AUTHORIZATION { get; }
        string LBL_BALANCE { get; }
        string LBL_CHECK { get; }

        /// <summary>
        /// Each TXT_VOID_ entry pairs with one of the five transaction texts above it.
        /// </summary>
        string TXT_APPROVED { get; }
        string TXT_DECLINED { get; }
        string TXT_CARDACTIVE { get; }
        string TXT_CARDINACTIVE { get; }
        string TXT_PURCHASE { get; }
        string TXT_REFUND { get; }
        string TXT_ACTIVATE { get; }
        string TXT_LOAD { get; }
        string TXT_WITHDRAW { get; }
        string TXT_VOID_PURCHASE { get; }
        string TXT_VOID_REFUND { get; }
        string TXT_VOID_ACTIVATE { get; }
        string TXT_VOID_LOAD { get; }
        string TXT_VOID_WITHDRAW { get; }

        /// <summary>
        /// Exclusive and Freebees amounts each get added, used and balance labels; the total
        /// balance label is separate.
        /// </summary>
        string LBL_EXCLUSIVE_ADDED { get; }
        string LBL_EXCLUSIVE_USED { get; }
        string LBL_EXCLUSIVE_BALANCE { get; }
        string LBL_FREEBEES_ADDED { get; }
        string LBL_FREEBEES_USED { get; }
        string LBL_FREEBEES_BALANCE { get; }
        string LBL_TOTAL_BALANCE { get; }
    }
}
