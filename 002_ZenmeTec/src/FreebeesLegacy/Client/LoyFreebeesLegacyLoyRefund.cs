/*
 * Builds, sends and parses a loyalty refund that points back at an earlier transaction. Its
 * invoice carries the original authorization number, workstation and check number, all taken from
 * the request. It is posted to the same transaction endpoint as a purchase, but with code 03. The
 * reply type reads the new authorization number and the money and bees paid, and renders its own
 * receipt sections.
 */
using System.Xml.Serialization;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    public class LoyFreebeesLegacyLoyRefund : LoyFreebeesLegacyBase<Loy, LoyFreebeesLegacyLoyRefund.RequestBody, LoyFreebeesLegacyLoyRefund.ResponseBody>
    {
        /// <summary>
        /// The invoice and departments are captured from the request here, before Send is called.
        /// </summary>
        public LoyFreebeesLegacyLoyRefund(IVelbeTecRequest req) : base(req)
        {
            Manual = false;
            Invoice = new RefundedInvoice(req);
            Departments = Department.ListFrom(req);

        }

        public bool Manual { get; set; }

        public RefundedInvoice Invoice { get; set; }

        public Department[] Departments { get; set; }

        /// <summary>
        /// A transport error returns (null, err); any body that arrives is parsed as XML.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            var (status, body, err) = Send(POST, "Lanvalia/1.1/Freebees/Transaction", "", new RequestBody(this, Card, Manual)
            {
                Invoice = Invoice,
                Department = Departments,
            });
            if (err != null) return (null, err);
            return ParseXml<ResponseBody>(body);
        }

        /// <summary>
        /// This is the request invoice: the invoice fields plus the three references identifying
        /// the transaction being refunded.
        /// </summary>
        public class RefundedInvoice : GenericLoyInvoice
        {
            /// <summary>
            /// XmlSerializer needs this parameterless constructor.
            /// </summary>
            public RefundedInvoice() { }

            public RefundedInvoice(IVelbeTecRequest req) : base(req)
            {
                // The earlier transaction's authorization number comes from the request's
                // NoTransaction.
                RefundAuthorizationNo = req.NoTransaction;
                // The workstation ID combines the station to reverse with the licence through
                // FormatWorkstationId.
                RefundWorkstationID = FormatWorkstationId(req.NoStationToReverse, req.LanvaliaLicence);
                // The check number is sent as text, so 42 becomes "42".
                RefundInvoiceNo = req.NoCheckToReverse.ToString();
            }

            [XmlElement("RefundInvoiceNo")]
            public string RefundInvoiceNo { get; set; }

            [XmlElement("RefundWorkstationID")]
            public string RefundWorkstationID { get; set; }

            [XmlElement("RefundAuthorizationNo")]
            public string RefundAuthorizationNo { get; set; }
        }

        /// <summary>
        /// This is the reply invoice. Unlike the request invoice, it carries the new authorization
        /// number and the split between money paid and bees paid.
        /// </summary>
        public class AuthorizedRefundedInvoice : GenericLoyInvoice
        {
            [XmlElement("AuthorizationNo")]
            public string AuthorizationNo { get; set; }

            [XmlElement("MoneyPaid")]
            public int MoneyPaid { get; set; }

            [XmlElement("FreeBeesPaid")]
            public int FreeBeesPaid { get; set; }
        }

        [XmlRoot("PosResponse")]
        public class ResponseBody : LoyResponse, IReceiptableResponse, IErrorable
        {
            [XmlElement("Invoice")]
            public AuthorizedRefundedInvoice Invoice { get; set; }

            [XmlElement("Transaction")]
            public GenericLoyTransaction Transaction { get; set; }

            public void PutTitle(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // The refund title is always printed, whatever the transaction type, with the
                // request amount as given.
                receipt.AddLeftRight(tl.TXT_REFUND, FormatAmount(req.Amount));
            }

            public void PutResult(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // The authorization number is null when the reply has no invoice.
                PutResult(tl, req, receipt, Invoice?.AuthorizationNo);
            }

            public void PutBody(ZenmeTec.FreebeesLegacy.Translations.ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // Transaction details are printed only for approved replies that include a
                // transaction element.
                if (IsApproved && Transaction != null) Transaction.PutOnReceipt(tl, req, receipt);
            }
        }


        [XmlRoot("PosRequest")]
        public class RequestBody : GenericTransactionRequest
        {
            /// <summary>
            /// XmlSerializer needs a parameterless constructor.
            /// </summary>
            public RequestBody()
            {
            }

            /// <summary>
            /// The code is fixed at 03 for refunds; the action is Execute, as in purchases.
            /// </summary>
            internal RequestBody(IRequester req, string card, bool manual) :
                base(req, "Execute", "03", card, manual)
            {
            }

            [XmlElement("Invoice")]
            public RefundedInvoice Invoice { get; set; }

            [XmlElement("Department")]
            public Department[] Department { get; set; }
        }
    }
}
