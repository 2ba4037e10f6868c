/*
 * Lets a response feed a receipt: it names its card label and writes title, result and body
 * sections, each using the translations and the request.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client;

internal interface IReceiptableResponse
{
  string GetCardLabel(ITranslations tl);

  void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt);

  void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt);

  void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt);
}
