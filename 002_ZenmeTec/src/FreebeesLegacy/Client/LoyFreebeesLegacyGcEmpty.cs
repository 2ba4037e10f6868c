/*
 * Empties a gift card by posting a PosRequest with action Execute and type code "06" to the
 * transaction endpoint. The constructor fills Manual and Invoice, and Send reads them again at
 * each call, so a caller can change them in between. The reply's Invoice element is read as the
 * invoice fields plus an AuthorizationNo, which the result line prints. The body shows the new
 * balance for an approved reply that has a Transaction element.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcEmpty : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcEmpty.RequestBody, LoyFreebeesLegacyGcEmpty.ResponseBody> {

		public bool Manual { get; set; }
		public GenericGcInvoice Invoice { get; set; }

		public LoyFreebeesLegacyGcEmpty(IVelbeTecRequest req) : base(req) {
			Manual = false;
			// Invoice starts from the current request's data; replacing it before Send changes
			// what gets posted.
			Invoice = new GenericGcInvoice(req);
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

		public class AuthorizedInvoice : GenericGcInvoice {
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
				receipt.AddCenter(tl.TXT_WITHDRAW);
			}

			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				// Null-conditional: a reply with no Invoice element passes null here instead of
				// throwing.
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

			internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "06", card, manual) { }

			[XmlElement("Invoice")]
			public GenericGcInvoice Invoice { get; set; }
		}
	}
}
