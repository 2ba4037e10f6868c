/*
 * Sends a gift card activation to the Lanvalia GiftCard Transaction endpoint and maps the XML
 * reply into a response that can print itself on a receipt. The constructor fills Invoice from the
 * request. Send wraps Card, Manual and that Invoice in a RequestBody serialized as PosRequest. The
 * PosResponse reply is parsed into ResponseBody, whose Put methods write the title, result and
 * balance lines.
 */
using ZenmeTec.FreebeesLegacy.Translations;
using static ZenmeTec.EftProcessTools;

namespace ZenmeTec.FreebeesLegacy.Client
{
	public class LoyFreebeesLegacyGcActivate : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcActivate.RequestBody, LoyFreebeesLegacyGcActivate.ResponseBody>
	{
		public bool Manual { get; set; }
		public GenericGcInvoice Invoice { get; set; }
		public LoyFreebeesLegacyGcActivate(IVelbeTecRequest req) : base(req) { Manual = false; Invoice = new GenericGcInvoice(req); }

		public override (ResponseBody, Error) Send(IVelbeTecRequest req)
		{
			// A transport error returns (null, error) at once; only a reply without error is
			// parsed as XML into ResponseBody.
			var (_, json, error) = Send(POST, "Lanvalia/1.1/GiftCard/Transaction", "", new RequestBody(this, Card, Manual) { Invoice = Invoice });
			return error != null ? (null, error) : ParseXml<ResponseBody>(json);
		}

		public class AuthorizedInvoice : GenericGcInvoice
		{
			[System.Xml.Serialization.XmlElement("AuthorizationNo")]
			public string AuthorizationNo { get; set; }
		}

		[System.Xml.Serialization.XmlRoot("PosResponse")]
		public class ResponseBody : GcResponse, IReceiptableResponse, IErrorable
		{
			[System.Xml.Serialization.XmlElement("Invoice")]
			public AuthorizedInvoice Invoice { get; set; }

			[System.Xml.Serialization.XmlElement("Transaction")]
			public GenericGcTransaction Transaction { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt)
			{
				receipt.AddCenter(tl.TXT_ACTIVATE, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
			}
			/// <summary>
			/// Invoice may be absent from the reply, in which case a null authorization number is
			/// passed on.
			/// </summary>
			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) { PutResult(tl, req, receipt, Invoice?.AuthorizationNo); }

			public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt)
			{
				if (IsApproved)
				{
					// The balance line is printed only for an approved reply that carried a
					// Transaction element.
					if (Transaction != null) receipt.AddLeftRight(tl.LBL_BALANCE, FormatAmount(Transaction.NewBalance), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
				}
			}
		}

		[System.Xml.Serialization.XmlRoot("PosRequest")]
		public class RequestBody : GenericTransactionRequest
		{
			/// <summary>
			/// XmlSerializer needs this parameterless constructor to build the type.
			/// </summary>
			public RequestBody() { }
			internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "07", card, manual) { }


			[System.Xml.Serialization.XmlElement("Invoice")]
			public GenericGcInvoice Invoice { get; set; }
		}
	}
}
