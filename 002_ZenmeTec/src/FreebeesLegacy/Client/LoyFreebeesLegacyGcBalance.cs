/*
 * Asks the gift card service for one card's state and prints it on a receipt. The constructor
 * hands the request to the base class. Send wraps the base's Card in a CardRequest, posts it to
 * the card endpoint and deserializes the CardResponse. The receipt builder then calls the three
 * Put methods. The title stays empty and the result line carries no authorization number. The body
 * shows balance and active state only for an approved reply that has a Card element.
 */
using static ZenmeTec.EftProcessTools;
using System.Xml.Serialization;
using System;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client {
	public class LoyFreebeesLegacyGcBalance : LoyFreebeesLegacyBase<Gc, LoyFreebeesLegacyGcBalance.RequestBody, LoyFreebeesLegacyGcBalance.ResponseBody> {
		public LoyFreebeesLegacyGcBalance(IVelbeTecRequest req) : base(req) { }

		public override (ResponseBody, Error) Send(IVelbeTecRequest req) {
			(var code, var output, var err) = Send(POST, "Lanvalia/1.1/GiftCard/Card", "", new RequestBody(this, this.Card));
			if (err != null) {
				return (null, err);
			}
			else {
				return ParseXml<ResponseBody>(output);
			}
		}

		[XmlRoot("CardResponse")]
		public class ResponseBody : GcResponse, IReceiptableResponse, IErrorable {

			[XmlElement("Card")]
			public CardT Card { get; set; }

			public void PutTitle(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
			}

			public void PutResult(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				PutResult(tl, req, receipt, "");
			}

			public void PutBody(ITranslations tl, IVelbeTecRequest req, TaggedReceiptBuilder receipt) {
				if (IsApproved && Card != null) {
					receipt.AddLeftRight(tl.LBL_BALANCE, FormatAmount(Card.Balance));
					// Active 0 prints the inactive text; any other value, such as 1 or 2, prints
					// the active text.
					receipt.AddLeftRight("", (Card.Active == 0) ? tl.TXT_CARDINACTIVE : tl.TXT_CARDACTIVE);
				}
			}

			public class CardT {
				[XmlElement("Number")]
				public String Number { get; set; }
				[XmlElement("MemberShipId")]
				public String MembershipId { get { return Number; } set { Number = value; } }
				[XmlElement("Balance")]
				public int Balance { get; set; }
				[XmlElement("Active")]
				public int Active { get; set; }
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
