/*
 * Refunds an earlier gift card transaction. The constructor builds a RefundedInvoice that copies
 * from the request the transaction number, workstation and check number of the operation being
 * reversed, next to the amount fields of GcInvoiceWithAmount. Send posts it as a PosRequest with
 * type code "03" and parses the PosResponse, whose invoice adds an AuthorizationNo. The receipt
 * shows the requested amount in the title and the authorization number in the result line. For an
 * approved reply with a Transaction, it also shows the new balance.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcRefund : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcRefund.RequestBody, LoyFreebeesLegacyGcRefund.ResponseBody> {

		public bool Manual { get; set; }
		public RefundedInvoice Invoice { get; set; }

		public LoyFreebeesLegacyGcRefund(IVelbeTecRequest req) : base(req) {
			Manual = false;
			Invoice = new RefundedInvoice(req);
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

		public class RefundedInvoice : GcInvoiceWithAmount {
			/// <summary>
			/// Parameterless constructor kept for XmlSerializer, which needs one to create the
			/// object when reading a reply.
			/// </summary>
			public RefundedInvoice() { }
			public RefundedInvoice(IVelbeTecRequest req) : base(req) {
				RefundAuthorizationNo = req.NoTransaction;
				// Uses the workstation of the reversed sale, not the current one, formatted
				// together with the licence by the shared GenericLoyInvoice helper.
				RefundWorkstationID = GenericLoyInvoice.FormatWorkstationId(req.NoStationToReverse, req.LanvaliaLicence);
				// Converted to text because the XML element is a string; the number's own ToString
				// decides the format.
				RefundInvoiceNo = req.NoCheckToReverse.ToString();
			}

			[XmlElement("RefundInvoiceNo")]
			public String RefundInvoiceNo { get; set; }

			[XmlElement("RefundWorkstationID")]
			public String RefundWorkstationID { get; set; }

			[XmlElement("RefundAuthorizationNo")]
			public String RefundAuthorizationNo { get; set; }
		}

		/// <summary>
		/// Reply shape of the invoice: every refund field plus the AuthorizationNo the result line
		/// prints.
		/// </summary>
		public class AuthorizedRefundedInvoice : RefundedInvoice {
			[XmlElement("AuthorizationNo")]
			public String AuthorizationNo { get; set; }
		}

		[XmlRoot("PosResponse")]
		public class ResponseBody : GcResponse, IReceiptableResponse, IErrorable {
			[XmlElement("Invoice")]
			public AuthorizedRefundedInvoice Invoice { get; set; }

			[XmlElement("Transaction")]
			public GenericGcTransaction Transaction { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				receipt.AddLeftRight(tl.TXT_REFUND, FormatAmount(req.Amount));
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

			internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "03", card, manual) { }

			[XmlElement("Invoice")]
			public RefundedInvoice Invoice { get; set; }
		}
	}
}
