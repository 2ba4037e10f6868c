/*
 * Yes/no option where False is 0 and True is 1, like a bool.
 */
namespace ZenmeTec;

public enum LanvaliaEftGenericOption
{
  False,
  True,
}
