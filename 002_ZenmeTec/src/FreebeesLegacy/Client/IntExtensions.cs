using System;

namespace ZenmeTec.FreebeesLegacy.Client;

/// <summary>
/// Reads the request's integer codes (language, transaction type) as the enum they stand for.
/// </summary>
internal static class IntExtensions
{
  public static T As<T>(this int value) where T : Enum
  {
    return (T)Enum.ToObject(typeof(T), value);
  }
}
