/*
 * Lets a response feed a receipt: a translated title, its transaction id, and card and extra lines
 * written into a TaggedReceiptBuilder.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.AntavoSoldezo.Translations;

namespace ZenmeTec.AntavoSoldezo.Client;

internal interface IReceiptableResponse
{
  string GetTitle(ITranslations tl);

  string GetTransactionId();

  void PutCardExtras(ITranslations tl, TaggedReceiptBuilder builder);

  void PutExtras(ITranslations tl, TaggedReceiptBuilder builder);
}
