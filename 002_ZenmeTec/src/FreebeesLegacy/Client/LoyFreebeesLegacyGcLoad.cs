/*
 * Loads value onto a gift card. Send posts a PosRequest with action Execute and type code "05",
 * carrying an invoice with an amount, then parses the PosResponse. The constructor prepares that
 * invoice from the request, and Manual stays false until a caller sets it. On the receipt, the
 * title pairs the load label with the requested amount and the result line carries the returned
 * authorization number. The body adds the new balance only when the reply is approved and includes
 * a Transaction element.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcLoad : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcLoad.RequestBody, LoyFreebeesLegacyGcLoad.ResponseBody> {

		public bool Manual { get; set; }
		public GcInvoiceWithAmount Invoice { get; set; }

		public LoyFreebeesLegacyGcLoad(IVelbeTecRequest req) : base(req) {
			Manual = false;
			Invoice = new GcInvoiceWithAmount(req);
		}

		public override (ResponseBody, Error) Send(IVelbeTecRequest req) {
			(var code, var output, var err) = Send(POST, "Lanvalia/1.1/GiftCard/Transaction", "", new RequestBody(this, Card, Manual) { Invoice = Invoice });
			if (err != null) {
				return (null, err);
			}
			else {
				return ParseXml<ResponseBody>(output);
			}
		}

		public class AuthorizedInvoice : GcInvoiceWithAmount {
			[XmlElement("AuthorizationNo")]
			public String AuthorizationNo { get; set; }
		}

		[XmlRoot("PosResponse")]
		public class ResponseBody : GcResponse, IReceiptableResponse, IErrorable {
			[XmlElement("Invoice")]
			public AuthorizedInvoice Invoice { get; set; }

			[XmlElement("Transaction")]
			public GenericGcTransaction Transaction { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				// The title uses req.Amount, the amount asked for, not a figure from the reply, so
				// it prints the same amount even when the reply is declined.
				receipt.AddLeftRight(tl.TXT_LOAD, FormatAmount(req.Amount));
			}

			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				PutResult(tl, req, receipt, Invoice?.AuthorizationNo);
			}

			public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				if (IsApproved && Transaction != null) {
					receipt.AddLeftRight(tl.LBL_BALANCE, FormatAmount(Transaction.NewBalance));
				}
			}
		}

		[XmlRoot("PosRequest")]
		public class RequestBody : GenericTransactionRequest {
			public RequestBody() { }

			internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "05", card, manual) { }

			[XmlElement("Invoice")]
			public GcInvoiceWithAmount Invoice { get; set; }
		}
	}
}
