/*
 * English error texts whose member names and wording match MonerisCoreEnglish exactly, so only the
 * class name differs between the two.
 */
namespace ZenmeTec
{
    public static class PayAtTableEnglish
    {
        public const string MSG_INVALID_SERVER = "INVALID SERVER";
        public const string MSG_NO_OPEN_TABLES = "NO OPEN TABLES";
        public const string MSG_TABLE_DOES_NOT_EXIST = "TABLE DOES NOT EXIST";
        public const string MSG_CHECK_DOES_NOT_EXIST = "CHECK DOES NOT EXIST";
        public const string MSG_UNAUTHORIZED_SERVER = "UNAUTHORIZED SERVER";
        public const string MSG_TABLE_IN_USE = "TABLE IN USE";
    }
}
