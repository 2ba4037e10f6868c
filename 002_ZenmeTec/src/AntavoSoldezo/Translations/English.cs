/*
 * Supplies English receipt text through ITranslations, chosen by Translation.For for every
 * language except French. TXT_CARD_INFO is the centred title of balance receipts, and the LBL_
 * values are left-hand labels; each label ends in a colon and a space, so the value beside it
 * needs no separator.
 */
namespace ZenmeTec.AntavoSoldezo.Translations
{
    public struct English : ITranslations
    {
        public string TXT_CARD_INFO => "CARD INFO";
        public string TXT_ACCUMULATION => "ACCUMULATION";
        public string TXT_REFUND => "CANCEL";
        public string TXT_POINT_DETAIL => "POINTS DETAIL";

        public string LBL_DATE_TIME => "DATE/TIME: ";
        public string LBL_CARD_ID => "ACCOUNT: ";
        public string LBL_TRANSACTION => "TRANS: ";
        public string LBL_TIER_ID => "TIER: ";
        public string LBL_POINTS_EARNED => "POINTS EARNED: ";
        public string LBL_POINTS_BONUS_EARNED => "BONUS POINTS: ";
        public string LBL_POINTS_TOTAL_EARNED => "TOT. POINTS EARNED: ";
        public string LBL_POINTS_REDEEMED => "POINTS USED: ";
        public string LBL_POINTS_SPENDABLE => "AVAIL. POINTS: ";
        public string LBL_POINTS_SPENDABLE_VALUE => "AVAIL. VALUE: ";
    }
}
