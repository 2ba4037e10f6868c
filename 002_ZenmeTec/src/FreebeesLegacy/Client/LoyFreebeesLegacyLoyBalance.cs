/*
 * Queries the loyalty points of one card. Send wraps the base's Card in a CardRequest, posts it to
 * the Freebees card endpoint and deserializes the CardResponse. The receipt has no title, and its
 * result line has no authorization number. For an approved reply with a Card element, the body
 * prints each balance the reply includes.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	/// <summary>
	/// Loyalty points enquiry on the Freebees card endpoint; replies parse into LoyResponse, not
	/// GcResponse.
	/// </summary>
	public class LoyFreebeesLegacyLoyBalance : LoyFreebeesLegacyBase<Loy, LoyFreebeesLegacyLoyBalance.RequestBody, LoyFreebeesLegacyLoyBalance.ResponseBody> {
		public LoyFreebeesLegacyLoyBalance(IVelbeTecRequest req) : base(req) { }

		public override (ResponseBody, Error) Send(IVelbeTecRequest req) {
			(var code, var output, var err) = Send(POST, "Lanvalia/1.1/Freebees/Card", "", new RequestBody(this, this.Card));
			if (err != null) {
				return (null, err);
			}
			else {
				return ParseXml<ResponseBody>(output);
			}
		}

		[XmlRoot("CardResponse")]
		public class ResponseBody : LoyResponse, IReceiptableResponse, IErrorable {

			[XmlElement("Card")]
			public CardT Card { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
			}

			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				PutResult(tl, req, receipt, "");
			}

			public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				if (IsApproved && Card != null) {
					// Each balance is nullable, so a line appears only when its element was in the
					// reply. For example, with only TotalBalance 250 present, the body prints a
					// single large total line reading 250.
					if (Card.ExclusiveBalance != null) { receipt.AddLeftRight(tl.LBL_EXCLUSIVE_BALANCE, Card.ExclusiveBalance.Value.ToString()); }
					if (Card.FreebeesBalance != null) { receipt.AddLeftRight(tl.LBL_FREEBEES_BALANCE, Card.FreebeesBalance.Value.ToString()); }
					if (Card.TotalBalance != null) { receipt.AddLeftRight(tl.LBL_TOTAL_BALANCE, Card.TotalBalance.Value.ToString(), TaggedReceiptBuilder.ReceiptPartSize.LARGE); }
				}
			}

			public class CardT {
				[XmlElement("FirstName")]
				public String FirstName { get; set; }
				[XmlElement("LastName")]
				public String LastName { get; set; }
				[XmlElement("FreebeesBalance")]
				public int? FreebeesBalance { get; set; }
				[XmlElement("FreebeesOpeningBalance")]
				public int? FreebeesOpeningBalance { get { return FreebeesBalance; } set { FreebeesBalance = value; } }
				[XmlElement("ExclusiveBalance")]
				public int? ExclusiveBalance { get; set; }
				[XmlElement("ExclusiveOpeningBalance")]
				public int? ExclusiveOpeningBalance { get { return ExclusiveBalance; } set { ExclusiveBalance = value; } }
				[XmlElement("TotalBalance")]
				public int? TotalBalance { get; set; }
				[XmlElement("TotalOpeningBalance")]
				public int? TotalOpeningBalance { get { return TotalBalance; } set { TotalBalance = value; } }
				[XmlElement("SpendPointsIsAuthorized")]
				public int SpendPointsIsAuthorized { get; set; }
			}
		}

		[XmlRoot("CardRequest")]
		public class RequestBody : GenericCardRequest {
			public RequestBody() { }

			internal RequestBody(IRequester req, string card) : base(req) {
				CardNumber = card;
			}

			[XmlElement("CardNumber")]
			public String CardNumber { get; set; }
		}
	}
}
