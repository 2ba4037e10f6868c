/*
 * Print styles for a receipt line, from Standard (0, the default) to Small (6).
 */
namespace ZenmeTec;

public enum LanvaliaPrinterLineType
{
  Standard,
  Double,
  Standard_Red,
  Double_Red,
  Large,
  Large_Red,
  Small,
}
