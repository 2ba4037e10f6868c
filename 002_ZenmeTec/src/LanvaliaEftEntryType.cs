/*
 * How card data was entered; Unknown is 0 and therefore the default.
 */
namespace ZenmeTec;

public enum LanvaliaEftEntryType
{
  Unknown,
  Manual,
  Swiped,
  Chip,
}
