namespace ZenmeTec;

/// <summary>
/// French = 0 and English = 1. Reordering the members swaps the two languages.
/// </summary>
public enum LanvaliaEftCardLanguage
{
  French,
  English,
  // Older names of the same two languages.
  FR = French,
  FRENCH = French,
  VEL_FRE = French,
  LANVALIA_EFT_CUSTOMER_LANGUAGE_FRENCH = French,
  VEL_ENG = English,
  LANVALIA_EFT_CUSTOMER_LANGUAGE_ENGLISH = English,
}
