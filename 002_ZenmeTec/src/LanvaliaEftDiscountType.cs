namespace ZenmeTec;

/// <summary>
/// Numbering starts at 1, so default(LanvaliaEftDiscountType), which is 0, matches no member.
/// </summary>
public enum LanvaliaEftDiscountType
{
  Percent = 1,
  Amount = 2,
  Code = 3,
}
