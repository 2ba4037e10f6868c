/*
 * Serial parity modes from None (0) to Space (4); None is the default.
 */
namespace ZenmeTec;

public enum LanvaliaEftParity
{
  None,
  Odd,
  Even,
  Mark,
  Space,
}
