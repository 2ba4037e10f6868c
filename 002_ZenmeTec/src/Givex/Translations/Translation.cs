/*
 * Returns French translations for FR and English ones for every other language.
 */
namespace ZenmeTec.Givex.Translations {
  public static class Translation {
    public static ITranslations For(LanvaliaEftCardLanguage lang) =>
      lang == LanvaliaEftCardLanguage.FR
        ? new French()  as ITranslations
        : new English() as ITranslations;
  }
}
