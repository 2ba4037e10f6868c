/*
 * Link type: serial Rs232 (0, the default) or Ethernet (1).
 */
namespace ZenmeTec;

public enum LanvaliaEftCommunicationType
{
  Rs232,
  Ethernet,
}
