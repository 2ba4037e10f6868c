/*
 * Lets a result supply its error message in the language of the ITranslations it is given.
 */
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client;

public interface IErrorable
{
  string GetMessage(ITranslations translations);
}
