/*
 * Device model codes that start at Unknown = 0, so an unset field reads as Unknown. The values run
 * from 1 to 16 without gaps, in the order they are listed.
 */
namespace ZenmeTec;

public enum LanvaliaEftDeviceModel
{
  Unknown = 0,
  Verifone_SC5000 = 1,
  Verifone_Vx810 = 2,
  Ingenico_i3070 = 3,
  Verifone_Vx570 = 4,
  Verifone_Vx820 = 5,
  Ingenico_iPP350 = 6,
  Ingenico_iWL250 = 7,
  Ingenico_iCT250 = 8,
  Ingenico_iPP320 = 9,
  Pax_S80 = 10, // 0x0000000A
  Ingenico_Desk5000 = 11, // 0x0000000B
  Ingenico_iSMP4 = 12, // 0x0000000C
  CardConnect_Bolt = 13, // 0x0000000D
  Verifone_P400_Cloud = 14, // 0x0000000E
  Pax_Generic = 15, // 0x0000000F
  Verifone_P400_Pospad = 16, // 0x00000010
}
