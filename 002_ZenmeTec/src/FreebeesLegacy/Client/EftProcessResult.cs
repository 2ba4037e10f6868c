namespace ZenmeTec.FreebeesLegacy.Client;

/// <summary>
/// Value written to the response's Result: 1 means approved, as the POS reads it.
/// </summary>
public enum EftProcessResult
{
  APPROVED = 1,
}
