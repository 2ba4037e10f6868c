/*
 * Numbering starts at 1, so default(LanvaliaSearchType), which is 0, matches no member.
 */
namespace ZenmeTec;

public enum LanvaliaSearchType
{
  CardNumber = 1,
  PhoneNumber = 2,
  Email = 3,
}
