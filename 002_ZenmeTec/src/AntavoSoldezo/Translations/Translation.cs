/*
 * Picks French text for FRENCH and English for every other language value, including unknown ones.
 */
namespace ZenmeTec.AntavoSoldezo.Translations
{
    public static class Translation
    {
        public static ITranslations For(LanvaliaEftCardLanguage lang) => lang switch
        {
            LanvaliaEftCardLanguage.FRENCH => new French(),
            _ => new English(),
        };
    }
}
