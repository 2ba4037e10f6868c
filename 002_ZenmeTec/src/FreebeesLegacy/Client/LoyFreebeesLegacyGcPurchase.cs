/*
 * Runs a gift card purchase, or its negative form, through the transaction endpoint. The negative
 * flag is fixed at construction. Send turns it, with Manual, the card and the invoice, into a
 * PosRequest only when it runs. The parsed PosResponse drives the receipt: the title shows the
 * requested amount and the result line shows the AuthorizationNo from the returned invoice. An
 * approved reply with a Transaction also adds the new balance.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcPurchase : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcPurchase.RequestBody, LoyFreebeesLegacyGcPurchase.ResponseBody> {

		public bool Manual { get; set; }
		/// <summary>
		/// Read by Send to pick the transaction type code; the constructor sets it, but it stays
		/// writable until Send is called.
		/// </summary>
		public bool Negative { get; set; }
		public GcInvoiceWithAmount Invoice { get; set; }

		public LoyFreebeesLegacyGcPurchase(IVelbeTecRequest req, bool negative) : base(req) {
			Manual = false;
			Negative = negative;
			Invoice = new GcInvoiceWithAmount(req);
		}

		public override (ResponseBody, Error) Send(IVelbeTecRequest req) {
			(var code, var output, var err) = Send(POST, "Lanvalia/1.1/GiftCard/Transaction", "", new RequestBody(this, Card, Manual, Negative) { Invoice = Invoice });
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
				receipt.AddLeftRight(tl.TXT_PURCHASE, FormatAmount(req.Amount));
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

			/// <summary>
			/// negate true sends type code "04" and false sends "01"; both use action Execute and
			/// the same endpoint.
			/// </summary>
			internal RequestBody(IRequester req, string card, bool manual, bool negate) : base(req, "Execute", negate ? "04" : "01", card, manual) { }

			[XmlElement("Invoice")]
			public GcInvoiceWithAmount Invoice { get; set; }
		}
	}
}
