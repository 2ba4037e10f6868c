/*
 * Voids an earlier loyalty transaction by posting an XML PosRequest to the Freebees transaction
 * endpoint and deserializing the PosResponse. The constructor captures from the request the check
 * and station in use now, and the check, station and authorization being reversed. Send wraps
 * these with the card and Manual flag in a RequestBody. The parsed ResponseBody then supplies
 * receipt lines, with a title chosen from the original transaction type.
 */
using System.Xml.Serialization;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
    public class LoyFreebeesLegacyLoyVoid : LoyFreebeesLegacyBase<Loy, LoyFreebeesLegacyLoyVoid.RequestBody, LoyFreebeesLegacyLoyVoid.ResponseBody>
    {
        #region Constructors
        /// <summary>
        /// Manual starts false and Invoice is built from req. Both are settable, and their values
        /// at the moment of Send are what gets posted.
        /// </summary>
        public LoyFreebeesLegacyLoyVoid(IVelbeTecRequest req) : base(req)
        {
            Manual = false;
            Invoice = new VoidedInvoice(req);
        }
        #endregion

        #region Properties
        public bool Manual { get; set; }
        public VoidedInvoice Invoice { get; set; }
        #endregion

        #region Base override
        /// <summary>
        /// A transport error returns (null, error) without parsing. Otherwise ParseXml produces the
        /// returned body and error pair.
        /// </summary>
        public override (ResponseBody, Error) Send(IVelbeTecRequest req)
        {
            (System.Net.HttpStatusCode? status, string content, Error error) = Send(POST, "Lanvalia/1.1/Freebees/Transaction", string.Empty, new RequestBody(this, Card, Manual) { Invoice = this.Invoice });

            if (error is not null)
            {
                return (null, error);
            }

            return ParseXml<ResponseBody>(content);
        }
        #endregion

        #region Body
        public class VoidedInvoice
        {
            #region Constructors
            /// <summary>
            /// The parameterless constructor lets XmlSerializer create instances while reading or
            /// writing this element.
            /// </summary>
            public VoidedInvoice() { }
            public VoidedInvoice(IVelbeTecRequest req)
            {
                InvoiceNo = req.NoCheck.ToString();
                // Both workstation IDs go through the same formatter with the licence, so the
                // current and reversed stations are encoded alike.
                WorkstationID = GenericLoyInvoice.FormatWorkstationId(req.NoStation, req.LanvaliaLicence);
                CancelAuthorizationNo = req.NoTransaction;
                CancelWorkstationID = GenericLoyInvoice.FormatWorkstationId(req.NoStationToReverse, req.LanvaliaLicence);
                CancelInvoiceNo = req.NoCheckToReverse.ToString();
            }
            #endregion

            #region Properties
            /// <summary>
            /// default! only silences nullable warnings; the properties stay null until set.
            /// </summary>
            [XmlElement("InvoiceNo")]
            public string InvoiceNo { get; set; } = default!;

            [XmlElement("WorkstationID")]
            public string WorkstationID { get; set; } = default!;

            [XmlElement("CancelInvoiceNo")]
            public string CancelInvoiceNo { get; set; } = default!;

            [XmlElement("CancelWorkstationID")]
            public string CancelWorkstationID { get; set; } = default!;

            [XmlElement("CancelAuthorizationNo")]
            public string CancelAuthorizationNo { get; set; } = default!;
            #endregion
        }

        /// <summary>
        /// The response-side invoice: the same fields plus the AuthorizationNo the server assigns
        /// to the void, which PutResult prints.
        /// </summary>
        public class AuthorizedVoidedInvoice : VoidedInvoice
        {
            #region Properties
            [XmlElement("AuthorizationNo")]
            public string AuthorizationNo { get; set; } = default!;
            #endregion
        }
        #endregion

        #region Response
        [XmlRoot("PosResponse")]
        public class ResponseBody : LoyResponse, IReceiptableResponse, IErrorable
        {
            #region Properties
            [XmlElement("Invoice")]
            public AuthorizedVoidedInvoice Invoice { get; set; } = default!;

            [XmlElement("Transaction")]
            public GenericLoyTransaction Transaction { get; set; } = default!;
            #endregion

            #region IReceiptableResponse
            /// <summary>
            /// Original types other than accumulation, redemption or refund fall through the switch
            /// and leave the receipt without a title.
            /// </summary>
            public void PutTitle(ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // Specific title for this transaction
                switch (req.OriginalTransactionType.As<LanvaliaEftTypeTransaction>())
                {
                    // Purchase cancellation
                    case LanvaliaEftTypeTransaction.LoyAccumulation:
                    case LanvaliaEftTypeTransaction.LoyRedemption:
                        receipt.AddCenter(tl.TXT_VOID_PURCHASE);
                        break;

                    // Refund cancellation
                    case LanvaliaEftTypeTransaction.LoyRefund:
                        receipt.AddCenter(tl.TXT_VOID_REFUND);
                        break;
                }
            }

            public void PutResult(ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt)
            {
                // Delegates to the inherited overload. A response with no Invoice passes a null
                // authorization number.
                PutResult(tl, req, receipt, Invoice?.AuthorizationNo);
            }
            /// <summary>
            /// Adds no lines, so a void receipt carries only the title and the result.
            /// </summary>
            public void PutBody(ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt) { }
            #endregion
        }
        #endregion

        #region Request
        [XmlRoot("PosRequest")]
        public class RequestBody : GenericTransactionRequest
        {
            #region Constructors
            public RequestBody() : base() { }
            /// <summary>
            /// The fixed "Execute" and "02" arguments pass unchanged to the base transaction
            /// request.
            /// </summary>
            internal RequestBody(IRequester req, string card, bool manual) : base(req, "Execute", "02", card, manual) { }
            #endregion

            #region Properties
            [XmlElement("Invoice")]
            public VoidedInvoice Invoice { get; set; }
            #endregion
        }
        #endregion
    }
}
