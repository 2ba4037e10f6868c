/*
 * French counterparts of MonerisCoreEnglish under identical member names. Every string here is
 * unaccented uppercase, so all of them stay within plain ASCII.
 */
namespace ZenmeTec
{
    public static class MonerisCoreFrancais
    {
        public const string MSG_INVALID_SERVER = "SERVEUR INVALIDE";
        public const string MSG_NO_OPEN_TABLES = "AUCUNE TABLE OUVERTE";
        public const string MSG_TABLE_DOES_NOT_EXIST = "LA TABLE N'EXISTE PAS";
        public const string MSG_CHECK_DOES_NOT_EXIST = "LA FACTURE N'EXISTE PAS";
        public const string MSG_UNAUTHORIZED_SERVER = "SERVEUR NON AUTORISE";
        public const string MSG_TABLE_IN_USE = "TABLE EN UTILISATION";
    }
}
