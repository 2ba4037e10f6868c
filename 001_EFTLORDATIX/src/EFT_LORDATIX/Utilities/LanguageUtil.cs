using System.Globalization;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Language of the current UI culture as a two-letter code, e.g. "fr" for fr-CA.
    /// </summary>
    public class LanguageUtil : ILanguage
    {
        public string getLanguageCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
