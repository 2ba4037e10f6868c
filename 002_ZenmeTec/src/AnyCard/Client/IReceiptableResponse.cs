/*
 * Lets a response feed a receipt: a label chosen from the request, a FormattedAmount balance, its
 * transaction id and card lines.
 */
using static ZenmeTec.EftProcessTools;
using ZenmeTec.AnyCard.Translations;

namespace ZenmeTec.AnyCard.Client;

internal interface IReceiptableResponse
{
  string GetLabel(IVelbeTecRequest req);

  FormattedAmount GetBalance();

  string GetTransactionId();

  void PutCardExtras(IVelbeTecRequest req, TaggedReceiptBuilder builder);
}
