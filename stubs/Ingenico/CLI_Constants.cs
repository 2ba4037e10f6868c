// Stand-in for the Ingenico SDK constants (Ingenico.CLI.CLI_Constants in com.ingenico.cli.comconcert.dll,
// not served by NuGet). Holds the card brand codes MiriRen maps issuer names to; the numbers are the
// ones EftGlobalUKProcess.cs and LanvaliaEftCardBrand use for the same brands.
namespace Ingenico.CLI
{
    public static class CLI_Constants
    {
        public enum CardBrand
        {
            UNKNOWN = 0,
            VISA = 1,
            MASTERCARD = 2,
            DEBIT = 3,
            AMEX = 4,
            DINERS = 5,
            PRIVATE = 6,
            GAS = 8,
            SEARS = 9,
            DISCOVER = 10,
            BLANCHE = 11,
            NOVUS = 19,
            VISADEBIT = 21,
            MAESTRO = 22,
            UNIONPAY = 23
        }
    }
}
