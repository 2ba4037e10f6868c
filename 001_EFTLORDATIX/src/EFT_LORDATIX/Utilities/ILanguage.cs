/*
 * Supplies a language code as a string through an interface.
 */
namespace EFT_LORDATIX.Utilities
{
    public interface ILanguage
    {
        string getLanguageCode();
    }
}
