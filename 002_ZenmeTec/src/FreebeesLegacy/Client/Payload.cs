/*
 * XML payload types exchanged with the Freebees service, plus helpers that build them from an
 * IVelbeTecRequest and turn replies into receipt lines. Request classes copy credentials and a
 * timestamp from an IRequester and are serialized as attributes. Invoice classes derive totals
 * from the order details or from the plain amount. Response classes decide approval from
 * ResultCode and build error text from the first error or the warning. Amounts are integers in
 * hundredths, as FormatAmount divides them by 100, and Department also scales item quantities by
 * 100. Error carries a message and, optionally, an HTTP status back to callers.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using ZenmeTec.FreebeesLegacy.Translations;

namespace ZenmeTec.FreebeesLegacy.Client
{
	/// <summary>
	/// Warning element of a response; GetMessage uses it only when the Errors list is empty or
	/// missing.
	/// </summary>
	public class GenericWarning
	{
		[XmlElement( "Code" )]
		public string Code { get; set; }

		[XmlElement( "ShortMsg" )]
		public string ShortMsg { get; set; }

		[XmlElement( "LongMsg" )]
		public string LongMsg { get; set; }
	}

	/// <summary>
	/// One entry of the Errors list; GetMessage reads Code and ShortMsg from the first entry only.
	/// </summary>
	public class GenericError
	{
		[XmlElement( "Type" )]
		public string Type { get; set; }

		[XmlElement( "Code" )]
		public string Code { get; set; }

		[XmlElement( "ShortMsg" )]
		public string ShortMsg { get; set; }

		[XmlElement( "LongMsg" )]
		public string LongMsg { get; set; }

		[XmlElement( "CorrectiveAction" )]
		public string CorrectiveAction { get; set; }

		[XmlElement( "MessageID" )]
		public string MessageID { get; set; }
	}

	/// <summary>
	/// GetMessage is the IErrorable entry point the client uses to turn a parsed error body into
	/// display text.
	/// </summary>
	public class GenericResponse : IErrorable
	{
		public class GenericResponseResult
		{
			[XmlElement( "ResultCode" )]
			public string ResultCode { get; set; }

			[XmlElement( "ResultMsg" )]
			public string ResultMsg { get; set; }

			[XmlArray( "Errors" )]
			[XmlArrayItem( "Error" )]
			public GenericError[] Errors { get; set; }

			[XmlElement( "Warning" )]
			public GenericWarning Warning { get; set; }
		}

		[XmlElement( "Result" )]
		public GenericResponseResult Result { get; set; }

		public bool IsApproved
		{
			get
			{
				// Only ResultCode "0" or "1" counts as approved. A missing Result, a non-numeric
				// code or any other number, for example "2", is treated as declined.
				return Result != null
					&& int.TryParse( Result.ResultCode, out int code )
					&& ( code == 0 || code == 1 );	// 0 or 1 means OK, and all others are errors
			}
		}

		/// <summary>
		/// When approved, writes an authorization line if authNum is present, then the approved
		/// text. When declined, writes the declined text followed by ResultMsg right-aligned, if it
		/// is not empty.
		/// </summary>
		public void PutResult( ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt, string authNum )
		{
			if( IsApproved )
			{
				if( !string.IsNullOrEmpty( authNum ) )
					receipt.AddLeftRight( tl.LBL_AUTHORIZATION, authNum, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddLeftRight( "", tl.TXT_APPROVED, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
			}
			else
			{
				receipt.AddLeftRight( "", tl.TXT_DECLINED, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				var msg = GetResultMessage( tl );
				if( !string.IsNullOrEmpty( msg ) )
					receipt.AddRight( msg, EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
			}
		}

		/// <summary>
		/// Returns ResultMsg, or an empty string when Result or ResultMsg is null.
		/// </summary>
		public string GetResultMessage( ITranslations translations )
		{
			return Result?.ResultMsg ?? "";
		}

		public string FormatAmount( int a )
		{
			// Treats the value as hundredths and formats it with the invariant culture, so 1234
			// gives "$12.34" and -5 gives "$-0.05".
			return "$" + ( (decimal)a / 100 ).ToString( "0.00", System.Globalization.CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Without a Result, the translated invalid-response text is returned. Otherwise ResultMsg
		/// is the base text: a non-empty ShortMsg from the first error, or from the warning if
		/// there are no errors, replaces it, and a non-empty Code is prefixed. For example, Code
		/// "E12" with ShortMsg "Card blocked" gives "[E12] Card blocked". With a Result but no
		/// ResultMsg, errors or warning, null is returned.
		/// </summary>
		public string GetMessage( ITranslations translations )
		{
			string msg = translations.MSG_INVALIDRESPONSE;
			if( Result != null )
			{
				msg = Result.ResultMsg;
				if( Result.Errors?.Length > 0 )
				{
					var err = Result.Errors[ 0 ];
					if( !String.IsNullOrEmpty( err.ShortMsg ) )
						msg = err.ShortMsg;
					if( !String.IsNullOrEmpty( err.Code ) )
						msg = "[" + err.Code + "] " + msg;
				}
				else if( Result.Warning != null )
				{
					var err = Result.Warning;
					if( !string.IsNullOrEmpty( err.ShortMsg ) )
						msg = err.ShortMsg;
					if( !string.IsNullOrEmpty( err.Code ) )
						msg = "[" + err.Code + "] " + msg;
				}
			}
			return msg;
		}
	}

	/// <summary>
	/// Differs from LoyResponse only in which translated card label it returns.
	/// </summary>
	public class GcResponse : GenericResponse
	{
		public string GetCardLabel( ITranslations tl )
		{
			return tl.LBL_GIFTCARD_ID;
		}
	}

	public class LoyResponse : GenericResponse
	{
		public string GetCardLabel( ITranslations tl )
		{
			return tl.LBL_POINTCARD_ID;
		}
	}

	public class GenericRequest
	{
		/// <summary>
		/// The parameterless constructor is required by XmlSerializer; the internal one fills the
		/// fields for an outgoing request.
		/// </summary>
		public GenericRequest()
		{ }

		internal GenericRequest( IRequester r )
		{
			PartnerId = r.PartnerId;
			LocationId = r.LocationId;
			SecurityKey = r.SecurityKey;
			Lang = r.Language;

			CashierName = r.EmployeeName;

			// Date and Hour are taken from the register's local clock.
			var local = DateTime.Now;
			// The date uses yyyyMMdd and the time uses HHmm on a 24-hour clock, so 14:05 becomes
			// "1405".
			Date = local.ToString( "yyyyMMdd" );
			Hour = local.ToString( "HHmm" );
		}

		/// <summary>
		/// Every request field is written as an attribute of the root element, so the credentials
		/// travel in the XML body as well as in the log, where they are masked.
		/// </summary>
		[XmlAttribute( "PartnerId" )]
		public string PartnerId { get; set; }

		[XmlAttribute( "LocationId" )]
		public string LocationId { get; set; }

		[XmlAttribute( "SecurityKey" )]
		public string SecurityKey { get; set; }

		[XmlAttribute( "lang" )]
		public string Lang { get; set; }

		[XmlAttribute( "CashierName" )]
		public string CashierName { get; set; }

		[XmlAttribute( "Date" )]
		public string Date { get; set; }

		[XmlAttribute( "Hour" )]
		public string Hour { get; set; }
	}

	public class GenericCardRequest : GenericRequest
	{
		public GenericCardRequest() : base() { }

		internal GenericCardRequest( IRequester r ) : base( r ) { }
	}

	public class GenericTransactionRequest : GenericRequest
	{
		public GenericTransactionRequest() : base() { }

		internal GenericTransactionRequest( IRequester r, string execType, string actionType, string card, bool manual ) : base( r )
		{
			Action = execType;
			ActionType = actionType;
			CardNo = card;
			// The boolean is sent as the string "1" or "0".
			CardManual = ( manual ? "1" : "0" );
		}

		[XmlAttribute( "Action" )]
		public string Action { get; set; }

		[XmlAttribute( "ActionType" )]
		public string ActionType { get; set; }

		[XmlAttribute( "CardNo" )]
		public string CardNo { get; set; }

		[XmlAttribute( "CardManual" )]
		public string CardManual { get; set; }
	}

	public class GenericGcInvoice
	{
		public GenericGcInvoice() { }

		public GenericGcInvoice( IVelbeTecRequest req )
		{
			InvoiceNo = req.NoCheck.ToString();
			// Uses the same workstation format as loyalty invoices, so both services see the same
			// identifier.
			WorkstationID = GenericLoyInvoice.FormatWorkstationId( req.NoStation, req.LanvaliaLicence );
		}

		[XmlElement( "InvoiceNo" )]
		public string InvoiceNo { get; set; }

		[XmlElement( "WorkstationID" )]
		public string WorkstationID { get; set; }
	}

	public class GcInvoiceWithAmount : GenericGcInvoice
	{
		public GcInvoiceWithAmount() : base() { }

		public GcInvoiceWithAmount( IVelbeTecRequest req ) : base( req )
		{
			Total = req.Amount;
		}

		[XmlElement( "Total" )]
		public int Total { get; set; }
	}

	public class GenericLoyInvoice
	{
		public GenericLoyInvoice()
		{ }

		public GenericLoyInvoice( IVelbeTecRequest req )
		{
			// Counts as financial when there are no order details, or when the details have a zero
			// subtotal and no items. In that case both totals come from req.Amount.
			IsFinancialTransaction =
				( ( req.LOY_OrderDetails == null )
				|| ( ( req.LOY_OrderDetails.SubTotal == 0 ) && ( ( req.LOY_OrderDetails.Items?.Length ?? 0 ) == 0 ) ) );
			InvoiceNo = req.NoCheck.ToString();
			WorkstationID = FormatWorkstationId( req.NoStation, req.LanvaliaLicence );
			if( IsFinancialTransaction )
			{
				SubTotal = req.Amount;
				Total = req.Amount;
			}
			else
			{
				// Because ?? binds more loosely than +, this is (SubTotal + DiscountTotal) ?? 0.
				// For example, SubTotal 1000 with DiscountTotal 150 gives 1150.
				SubTotal = req.LOY_OrderDetails?.SubTotal + req.LOY_OrderDetails?.DiscountTotal ?? 0;
				Total = req.LOY_OrderDetails?.Total ?? 0;
			}
		}

		public static string FormatWorkstationId( int ws, int licence )
		{
			// Licence 12 with station 3 gives "12003".
			return ( licence * 1000 + ws ).ToString();
		}

		/// <summary>
		/// Kept out of the XML; it only steers how the constructors here fill the amounts.
		/// </summary>
		[XmlIgnore]
		public bool IsFinancialTransaction { get; private set; }

		[XmlElement( "InvoiceNo" )]
		public string InvoiceNo { get; set; }

		[XmlElement( "WorkstationID" )]
		public string WorkstationID { get; set; }

		[XmlElement( "SubTotal" )]
		public int SubTotal { get; set; }

		[XmlElement( "Total" )]
		public int Total { get; set; }
	}

	public class LoyPaidInvoice : GenericLoyInvoice
	{
		public LoyPaidInvoice() : base() { }

		public LoyPaidInvoice( IVelbeTecRequest req ) : base( req )
		{
			// For a financial transaction, the whole amount is counted as paid by points and
			// nothing as money.
			if( IsFinancialTransaction )
			{
				MoneyPaid = 0;
				FreeBeesPaid = req.Amount;
			}
			else
			{
				// An overpayment in the direction of the total's sign counts as no money paid. For
				// example, Total 1000 with Amount 1200 gives MoneyPaid 0, and Amount 300 gives
				// 700. A refund total of -1000 with Amount -1200 also gives 0.
				if( ( Total > 0 && req.Amount > Total ) || ( Total < 0 && req.Amount < Total ) )
				{
					// amount being overpaid do not represent real money
					MoneyPaid = 0;
				}
				else
				{
					MoneyPaid = Total - req.Amount;
				}
				FreeBeesPaid = req.Amount;
			}
		}

		[XmlElement( "MoneyPaid" )]
		public int MoneyPaid { get; set; }

		[XmlElement( "FreeBeesPaid" )]
		public int FreeBeesPaid { get; set; }
	}

	public class LoyAccumulationResultDetail
	{
		[XmlElement( "OldBalance" )]
		public int OldBalance { get; set; }

		[XmlElement( "NewBalance" )]
		public int NewBalance { get; set; }

		[XmlElement( "PointsAddedPurchase" )]
		public int PointsAddedPurchase { get; set; }

		[XmlElement( "PointsAddedPromotion" )]
		public int PointsAddedPromotion { get; set; }

		[XmlElement( "PointsAdded" )]
		public int PointsAdded { get; set; }

		[XmlElement( "PointsReceived" )]
		public int PointsReceived { get; set; }

		[XmlElement( "TotalPoints" )]
		public int TotalPoints { get; set; }
	}

	public class GenericLoyTransaction
	{
		[XmlElement( "Freebees" )]
		public LoyAccumulationResultDetail Freebees { get; set; }

		[XmlElement( "Exclusive" )]
		public LoyAccumulationResultDetail Exclusive { get; set; }

		[XmlElement( "Total" )]
		public LoyAccumulationResultDetail Total { get; set; }

		/// <summary>
		/// Sums PointsAdded and PointsReceived from the Total section, or returns 0 when that
		/// section is absent.
		/// </summary>
		public int GetTotalPointsAdded()
		{
			if( Total == null )
				return 0;
			return Total.PointsAdded + Total.PointsReceived;
		}

		/// <summary>
		/// Prints the Exclusive, Freebees and Total sections in that order, each only if present
		/// and each followed by an empty line; the total balance is printed in large type.
		/// </summary>
		public void PutOnReceipt( ITranslations tl, IVelbeTecRequest req, EftProcessTools.TaggedReceiptBuilder receipt )
		{
			if( Exclusive != null )
			{
				receipt.AddLeftRight( tl.LBL_EXCLUSIVE_ADDED, Exclusive.PointsAdded.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddLeftRight( tl.LBL_EXCLUSIVE_USED, Exclusive.PointsReceived.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddLeftRight( tl.LBL_EXCLUSIVE_BALANCE, Exclusive.NewBalance.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddEmptyLine();
			}
			if( Freebees != null )
			{
				receipt.AddLeftRight( tl.LBL_FREEBEES_ADDED, Freebees.PointsAdded.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddLeftRight( tl.LBL_FREEBEES_USED, Freebees.PointsReceived.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddLeftRight( tl.LBL_FREEBEES_BALANCE, Freebees.NewBalance.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.NORMAL, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddEmptyLine();
			}
			if( Total != null )
			{
				receipt.AddLeftRight( tl.LBL_TOTAL_BALANCE, Total.NewBalance.ToString(), EftProcessTools.TaggedReceiptBuilder.ReceiptPartSize.LARGE, EftProcessTools.TaggedReceiptBuilder.ReceiptPartColor.NORMAL );
				receipt.AddEmptyLine();
			}
		}
	}

	/// <summary>
	/// Gift-card balances before and after the operation, in the same integer units as the other
	/// amounts.
	/// </summary>
	public class GenericGcTransaction
	{
		[XmlElement( "OldBalance" )]
		public int OldBalance { get; set; }

		[XmlElement( "NewBalance" )]
		public int NewBalance { get; set; }
	}

	public class Department
	{
		/// <summary>
		/// Groups order items by Division, sorted by division key, and takes CODE from the first
		/// item of each group. Quantities are scaled by 100 and rounded by Convert.ToInt32, so 1.5
		/// becomes 150. Missing or empty items give an empty array.
		/// </summary>
		public static Department[] ListFrom( IVelbeTecRequest req )
		{
			if( req.LOY_OrderDetails?.Items?.Length > 0 )
			{
				return ( from OrderDetails.ItemT it in req.LOY_OrderDetails.Items
						group it by it.Division into g
						orderby g.Key
						select new Department
						{
							ID = g.Key,
							CODE = g.FirstOrDefault().DivisionExternalId,
							Items = ( from it in g
									  select new Item
									  {
										  ID = it.ItemId,
										  Code = it.PLU,
										  UnitAmt = it.UnitPrice,
										  Qty = Convert.ToInt32( it.Quantity * 100 ),             // WARNING: quantity is in 100ths of a quantity
										  Amt = it.TotalPrice
									  } ).ToArray()
						}
				).ToArray();
			}
			else
				return Array.Empty<Department>();
		}

		[XmlAttribute( "ID" )]
		public string ID { get; set; }

		[XmlAttribute( "CODE" )]
		public string CODE { get; set; }

		[XmlElement( "Item" )]
		public Item[] Items { get; set; }

		public class Item
		{
			[XmlElement( "ID" )]
			public string ID { get; set; }

			[XmlElement( "Code" )]
			public string Code { get; set; }

			[XmlElement( "UnitAmt" )]
			public int UnitAmt { get; set; }

			[XmlElement( "Qty" )]
			public int Qty { get; set; }

			[XmlElement( "Amt" )]
			public int Amt { get; set; }
		}
	}

	/// <summary>
	/// StatusCode is set only by the two-argument constructor. The exception constructor keeps only
	/// the exception's message.
	/// </summary>
	public class Error
	{
		public Error( HttpStatusCode? statusCode, string msg )
		{
			this.StatusCode = statusCode;
			Message = msg;
		}

		public Error( string msg )
		{
			Message = msg;
		}

		public Error( Exception ex )
		{
			Message = ex.Message;
		}

		public string Message { get; set; }
		public HttpStatusCode? StatusCode { get; set; }
	}
}
