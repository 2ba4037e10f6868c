/*
 * Builds, sends and parses a loyalty purchase transaction. The constructor captures the invoice
 * and the departments from the incoming request. Send wraps them, together with the card and the
 * manual and negative flags, into an XML PosRequest posted to the transaction endpoint, then
 * parses the PosResponse. The response type also renders its own receipt sections, which the
 * processors hand to BuildReceipts.
 */
using System.Xml.Serialization;

namespace ZenmeTec.FreebeesLegacy.Client
{
    public class LoyFreebeesLegacyLoyPurchase : LoyFreebeesLegacyBase<Loy, LoyFreebeesLegacyLoyPurchase.RequestBody, LoyFreebeesLegacyLoyPurchase.ResponseBody>
    {
        /// <summary>
        /// Negative selects the transaction code used by RequestBody. The accumulation and purchase
        /// processors pass false, and the manual refund path passes true.
        /// </summary>
        public LoyFreebeesLegacyLoyPurchase(IVelbeTecRequest req, bool negative) : base(req)
        {
            Manual = false;
            Negative = negative;
            Invoice = new LoyPaidInvoice(req);
            Departments = Department.ListFrom(req);
        }

        public bool Manual { get; set; }

        public bool Negative { get; set; }

        public LoyPaidInvoice Invoice { get; set; }

        public Department[] Departments { get; set; }

        /// <summary>
        /// Returns either a parsed body or an error: a transport error yields (null, err),
        /// otherwise the result of ParseXml is returned. Callers check the error before using the
        /// body.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (status, body, err) = Send(POST, "Lanvalia/1.1/Freebees/Transaction", "", new RequestBody(this, Card, Manual, Negative)
            {
                Invoice = Invoice,
                Department = Departments,
            });
            if (err != null) return (null, err);
            return ParseXml<ResponseBody>(body);
        }


        /// <summary>
        /// This is the reply's invoice: the invoice fields plus the authorization number the server
        /// assigned.
        /// </summary>
        public class AuthorizedInvoice : LoyPaidInvoice
        {
            [XmlElement("AuthorizationNo")]
            public string AuthorizationNo { get; set; }
        }

        [XmlRoot("PosResponse")]
        public class ResponseBody : LoyResponse, IReceiptableResponse, IErrorable
        {
            [XmlElement("Invoice")]
            public AuthorizedInvoice Invoice { get; set; }

            [XmlElement("Transaction")]
            public GenericLoyTransaction Transaction { get; set; }

            public void PutTitle(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                var t = (LanvaliaEftTypeTransaction)req.TransactionType;
                // Only purchase and forced purchase types get a title line; any other type sent
                // through this class prints no amount here.
                if (t == LanvaliaEftTypeTransaction.EftForcedPurchase || t == LanvaliaEftTypeTransaction.EftPurchase)
                    receipt.AddLeftRight(tl.TXT_PURCHASE, FormatAmount(req.Amount));
            }

            public void PutResult(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // Passes the authorization number, which is null when the reply had no invoice.
                PutResult(tl, req, receipt, Invoice?.AuthorizationNo);
            }

            public void PutBody(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // Transaction details go on the receipt only for approved replies that include a
                // transaction element.
                if (IsApproved && Transaction != null) Transaction.PutOnReceipt(tl, req, receipt);
            }
        }

        [XmlRoot("PosRequest")]
        public class RequestBody : GenericTransactionRequest
        {
            /// <summary>
            /// XmlSerializer needs this parameterless constructor to create the type.
            /// </summary>
            public RequestBody()
            {
            }

            /// <summary>
            /// When negate is set the code is 04, otherwise 01; both use the Execute action.
            /// </summary>
            internal RequestBody(IRequester req, string card, bool manual, bool negate) :
                base(req, "Execute", negate ? "04" : "01", card, manual)
            {
            }

            [XmlElement("Invoice")]
            public LoyPaidInvoice Invoice { get; set; }

            /// <summary>
            /// Each department is serialized as its own repeated Department element.
            /// </summary>
            [XmlElement("Department")]
            public Department[] Department { get; set; }
        }
    }
}
