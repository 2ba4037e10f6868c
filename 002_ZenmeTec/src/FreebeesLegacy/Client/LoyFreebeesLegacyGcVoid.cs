/*
 * Cancels an earlier gift card transaction. The constructor fills a VoidedInvoice from the request
 * with the transaction number, formatted workstation ID and check number to reverse. Send wraps it
 * in a PosRequest with type code "02" and parses the PosResponse. The receipt title depends on
 * which kind of transaction is being cancelled, and the result line carries the returned
 * authorization number. No balance is printed.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcVoid : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcVoid.RequestBody, LoyFreebeesLegacyGcVoid.ResponseBody> {

		public bool Manual { get; set; }
		public VoidedInvoice Invoice { get; set; }

		public LoyFreebeesLegacyGcVoid(IVelbeTecRequest req) : base(req) {
			Manual = false;
			Invoice = new VoidedInvoice(req);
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

		public class VoidedInvoice : GcInvoiceWithAmount {
			/// <summary>
			/// Kept for XmlSerializer, which creates instances through a parameterless constructor
			/// when reading the reply's invoice.
			/// </summary>
			public VoidedInvoice() { }
			public VoidedInvoice(IVelbeTecRequest req) : base(req) {
				CancelAuthorizationNo = req.NoTransaction;
				CancelWorkstationID = GenericLoyInvoice.FormatWorkstationId(req.NoStationToReverse, req.LanvaliaLicence);
				CancelInvoiceNo = req.NoCheckToReverse.ToString();
			}

			[XmlElement("CancelInvoiceNo")]
			public String CancelInvoiceNo { get; set; }

			[XmlElement("CancelWorkstationID")]
			public String CancelWorkstationID { get; set; }

			[XmlElement("CancelAuthorizationNo")]
			public String CancelAuthorizationNo { get; set; }
		}

		public class AuthorizedVoidedInvoice : VoidedInvoice {
			[XmlElement("AuthorizationNo")]
			public String AuthorizationNo { get; set; }
		}

		[XmlRoot("PosResponse")]
		public class ResponseBody : GcResponse, IReceiptableResponse, IErrorable {
			[XmlElement("Invoice")]
			public AuthorizedVoidedInvoice Invoice { get; set; }

			[XmlElement("Transaction")]
			public GenericGcTransaction Transaction { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				// OriginalTransactionType is cast to the enum so each kind of cancelled
				// transaction gets its own centred title. For example, a GcReload prints the
				// void-load text, and a GcForcedRedemption shares the void-purchase text with
				// GcRedemption.
				switch ((LanvaliaEftTypeTransaction)req.OriginalTransactionType) {
					case LanvaliaEftTypeTransaction.GcForcedRedemption:
					case LanvaliaEftTypeTransaction.GcRedemption: receipt.AddCenter(tl.TXT_VOID_PURCHASE); break;
					case LanvaliaEftTypeTransaction.GcActivation: receipt.AddCenter(tl.TXT_VOID_ACTIVATE); break;
					case LanvaliaEftTypeTransaction.GcCashOutCard: receipt.AddCenter(tl.TXT_VOID_WITHDRAW); break;
					case LanvaliaEftTypeTransaction.GcRefund: receipt.AddCenter(tl.TXT_VOID_REFUND); break;
					case LanvaliaEftTypeTransaction.GcReload: receipt.AddCenter(tl.TXT_VOID_LOAD); break;
					// The two loyalty kinds, and any value no case lists, leave the receipt
					// without a title line.
					case LanvaliaEftTypeTransaction.LoyRewardCouponsList:
					case LanvaliaEftTypeTransaction.LoyProfileSearch: break;
				}
			}

			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				PutResult(tl, req, receipt, Invoice?.AuthorizationNo);
			}

			/// <summary>
			/// Left empty, so a void receipt shows no balance even when the reply contains a
			/// Transaction element.
			/// </summary>
			public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
			}
		}

		[XmlRoot("PosRequest")]
		public class RequestBody : GenericTransactionRequest {
			public RequestBody() { }

			internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "02", card, manual) { }

			[XmlElement("Invoice")]
			public VoidedInvoice Invoice { get; set; }
		}
	}
}
