/*
 * Supplies French receipt text through ITranslations, used when the request language is FRENCH.
 * TXT_CARD_INFO is the centred title of balance receipts, and the LBL_ values are left-hand
 * labels; each label ends in a colon and a space, so the value beside it needs no separator.
 */
namespace ZenmeTec.AntavoSoldezo.Translations
{
    public struct French : ITranslations
    {
        public string TXT_CARD_INFO => "INFO. CARTE";
        public string TXT_ACCUMULATION => "ACCUMULATION";
        public string TXT_REFUND => "ANNULATION";
        public string TXT_POINT_DETAIL => "DÉTAIL DES POINTS";

        public string LBL_DATE_TIME => "DATE/HEURE: ";
        public string LBL_CARD_ID => "COMPTE: ";
        public string LBL_TRANSACTION => "TRANS: ";
        public string LBL_TIER_ID => "TIER: ";
        public string LBL_POINTS_EARNED => "POINTS GAGNÉS: ";
        public string LBL_POINTS_BONUS_EARNED => "POINTS BONUS: ";
        public string LBL_POINTS_TOTAL_EARNED => "TOT. POINTS GAGNÉS: ";
        public string LBL_POINTS_REDEEMED => "POINTS UTILISÉS: ";
        public string LBL_POINTS_SPENDABLE => "POINTS DISPO.: ";
        public string LBL_POINTS_SPENDABLE_VALUE => "VALEUR DISPO.: ";
    }
}
