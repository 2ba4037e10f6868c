namespace ZenmeTec;

/// <summary>
/// French = 0 and English = 1. Reordering the members swaps the two languages.
/// </summary>
public enum LanvaliaEftCardLanguage
{
  French,
  English,
}
