/*
 * Holds one host name constant, which is inlined into callers at compile time.
 */
namespace ZenmeTec
{
    public static class PayAtTableConst
    {
        public const string PAT_ADDRESS = "www.terminalmanagement.com";
    }
}
