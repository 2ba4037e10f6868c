/*
 * English texts for table and server errors. The member names match MonerisCoreFrancais one for
 * one, so either class can supply a message under the same name.
 */
namespace ZenmeTec
{
    public static class MonerisCoreEnglish
    {
        public const string MSG_INVALID_SERVER = "INVALID SERVER";
        public const string MSG_NO_OPEN_TABLES = "NO OPEN TABLES";
        public const string MSG_TABLE_DOES_NOT_EXIST = "TABLE DOES NOT EXIST";
        public const string MSG_CHECK_DOES_NOT_EXIST = "CHECK DOES NOT EXIST";
        public const string MSG_UNAUTHORIZED_SERVER = "UNAUTHORIZED SERVER";
        public const string MSG_TABLE_IN_USE = "TABLE IN USE";
    }
}
