/*
 * Talks to a SeeMyApps service over TLS for loyalty and gift-card operations and turns its XML
 * replies into response fields, messages and tagged receipts. SmaProcessTools holds the shared
 * helpers for messages, language, receipts and error codes. LoySeeMyAppsProcessLoy runs a loyalty
 * operation through DoProcessTransaction. When the reply carries an error code from the
 * terminal-id set, it runs LoySeeMyAppsProcessLoyActivation to get a new terminal id and retries
 * once. Subclasses build the query, send it with _makeRequest and read the reply in
 * _compileResponse through the per-instance ResponseXml. GcSeeMyAppsProcess handles gift cards
 * separately, using one static reply holder that all its calls share.
 */
using System;
using ZenmeTec.SeeMyApps.Utils.Tcp;

namespace ZenmeTec.SeeMyApps.Client
{
	public class SmaProcessTools : EftProcessTools
	{
		/// <summary>
		/// Error code -1 is passed when no integer errorCode could be read. In that case the whole
		/// text is replaced by a one-line message with no SEEMYAPPS header. Any other code is
		/// appended after the header, followed by the service message, or by a placeholder when
		/// errMsg is empty. For example, English with code 5 and "" gives the header, then "Error
		/// Code: 5", then "No error message provided", each followed by a blank line.
		/// </summary>
		public string SmaErrorMessage(LanvaliaEftCardLanguage lang, int errCode, string errMsg)
		{
			string message = "SEEMYAPPS\r\n\r\n\r\n";

			if (-1 == errCode)
			{
				if (lang == LanvaliaEftCardLanguage.French)
				{
					message = "Erreur: Échec d'obtenir l'élément de réponse de SMA";
				}
				else
				{
					message = "Error: Failed to get SMA response item";
				}
			}
			else
			{
				if (lang == LanvaliaEftCardLanguage.French)
				{
					message += "Code d'erreur: " + errCode + "\r\n\r\n";
					if (errMsg.Length > 0)
					{
						message += errMsg + "\r\n\r\n";
					}
					else
					{
						message += "Aucun message d'erreur fourni\r\n\r\n";
					}
				}
				else
				{
					message += "Error Code: " + errCode + "\r\n\r\n";
					if (errMsg.Length > 0)
					{
						message += errMsg + "\r\n\r\n";
					}
					else
					{
						message += "No error message provided\r\n\r\n";
					}
				}
			}

			return message;
		}

		/// <summary>
		/// Maps the numeric request language to a code: 1 gives "en", 0 gives "fr", and any other
		/// value gives an empty string.
		/// </summary>
		public static string SmaGetLanguage(IVelbeTecRequest request)
		{
			string lang = "";

			if (1 == request.Language)
			{
				lang = "en";
			}
			else if (0 == request.Language)
			{
				lang = "fr";
			}

			return lang;
		}

		/// <summary>
		/// Splits the receipt node on Environment.NewLine and centres each trimmed line in normal
		/// size. If reading or splitting throws, the error is logged and the builder is replaced by
		/// a fresh one. The JSON of an empty receipt is then returned instead of a partial one.
		/// </summary>
		public string SmaBuildReceipt(LoySeeMyAppsResponseXml responseXml, string logPath)
		{
			TaggedReceiptBuilder builder = new TaggedReceiptBuilder();

			try
			{
				foreach (var line in responseXml.GetResponseReceiptNodeValue().Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
				{
					builder.AddCenter(line.Trim(), TaggedReceiptBuilder.ReceiptPartSize.NORMAL);
				}
			}
			catch (Exception ex)
			{
				LogToFile($"Error: {ex.ToString()}", logPath);
				builder = new TaggedReceiptBuilder();
			}

			return builder.ToJson();
		}

		/// <summary>
		/// These codes make _compileResponse clear _isTerminalIdValid, which makes
		/// ProcessTransaction request a new terminal id through activation.
		/// </summary>
		public bool IsTerminalIdError(int iErrCode)
		{
			if (206 == iErrCode || 207 == iErrCode || 2101 == iErrCode)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Each instance keeps its own parsed reply and its own terminal-id flag, so a flag set by one
	/// reply is still seen by the next ProcessTransaction on the same instance.
	/// </summary>
	public class LoySeeMyAppsProcessLoy : SmaProcessTools
	{
		/// <summary>
		/// Process the transaction.
		/// </summary>
		public virtual bool ProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
            // Runs the operation once, and a retry is considered only when DoProcessTransaction
            // reports a reply. If _compileResponse marked the terminal id invalid, activation
            // writes a new id into response.SmaTerminalId, which is copied to request.TerminalId
            // before the single retry. The retry's result is not checked and every path returns
            // true, so callers read the outcome from response.Result.
            if (DoProcessTransaction(request, response, pipeValues))
			{
				if (_isTerminalIdValid)
				{
					return true;
				}
				else
				{
					if (_getTerminalId(request, response, pipeValues))
					{
						if (response.SmaTerminalId.Length > 0)
						{
							// The flag is set back to true before the retry. If the retry again
							// returns a terminal-id error, _compileResponse clears it, but no
							// further retry happens in this call.
							_isTerminalIdValid = true;
							request.TerminalId = response.SmaTerminalId;
                            DoProcessTransaction(request, response, pipeValues);
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The base step only cleans the card number and returns true. Subclasses override it to
		/// send their request and return whether a reply was parsed.
		/// </summary>
		public virtual bool DoProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			// Process
			if (0 == request.NoCard.IndexOf('M'))
			{
				// Removes a leading 'M' from the card number, so "M1234" becomes "1234"; an 'M'
				// anywhere else is kept. The balance subclass calls this base method before
				// building its query.
				request.NoCard = request.NoCard.Substring(1);
			}

			return true;
		}

		/// <summary>
		/// Gives subclasses read-only access to this instance's parsed reply, which _makeRequest
		/// fills and _compileResponse reads.
		/// </summary>
		protected LoySeeMyAppsResponseXml ResponseXml
		{
			get { return _responseXml; }
		}

		/// <summary>
		/// Sends the query to LOY_Host1/LOY_Port1 and loads the reply into ResponseXml. Returns
		/// true only when the reply is non-empty and parses. Before logging, every occurrence of
		/// the returned terminalId is replaced by five more 'x' characters than it has, so an
		/// 8-character id is logged as 13 x's.
		/// </summary>
		protected virtual bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool ret = false;
			try
			{
				string response = SocketExtensions.CreateRequest(query, request.LOY_Host1, request.LOY_Port1, timeout);
				if (response.Length > 0)
				{
					if (ResponseXml.Init(response, request.LogPath))
					{
						// hide terminal ID
						string terminalID = ResponseXml.GetResponseValueByTag("terminalId");
						if (terminalID.Length > 0)
						{
							response = response.Replace(terminalID, new string('x', terminalID.Length + 5));
						}

						LogToFile("SMA #" + request.PipeNumber + " -> " + response, request.LogPath);
						ret = true;
					}
				}
				else
				{
					LogToFile("SMA #" + request.PipeNumber + " -> " + response, request.LogPath);
				}
			}
			catch (Exception ex)
			{
				// An exception whose message starts with "LNG" carries reply text, and that text
				// is loaded into the reply holder. ret stays false, though, so _compileResponse
				// treats the call as having no reply.
				if ("LNG" == ex.Message.Substring(0, 3)) // Language message
				{
					var message = ex.Message;

					if (_responseXml.Init(message, request.LogPath))
					{
						LogToFile("SMA -> " + ex.Message, request.LogPath);
					}
					else
					{
						LogToFile("***Error: " + ex.ToString(), request.LogPath);
					}
					return ret;
				}

				LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return ret;
			}

			return ret;
		}

		/// <summary>
		/// Result starts at 1 when a reply exists and drops to 0 when errorCode is non-zero or is
		/// not an integer. A terminal-id error code also clears _isTerminalIdValid for
		/// ProcessTransaction. Without a reply, the communication-error text is French for language
		/// 0 and English otherwise. Acquirer and transaction type are copied in every case.
		/// </summary>
		protected virtual void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			if (hasReponse)
			{
				response.Result = 1;
				int errCode = 0;
				if (int.TryParse(_responseXml.GetResponseValueByTag("errorCode"), out errCode))
				{
					if (0 != errCode)
					{
						if (IsTerminalIdError(errCode))
						{
							_isTerminalIdValid = false;
						}
						response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, errCode, _responseXml.GetResponseValueByTag("errorMessage"));
						response.Result = 0;
					}
				}
				else
				{
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
					response.Result = 0;
				}
			}
			else
			{
				response.Result = 0;
				if (request.Language == 0)
				{
					response.Message = "ERREUR DE COMMUNICATION";
				}
				else
				{
					response.Message = "COMMUNICATION ERROR";
				}
			}

			response.Acquirer = request.Acquirer;
			response.TransactionType = request.TransactionType;
		}

		/// <summary>
		/// Fills the customer receipt from this instance's reply and asks for it to be printed
		/// without a header.
		/// </summary>
		protected void _buildReceipt(IVelbeTecRequest request, IVelbeTecResponse response)
		{
			response.TaggedCustomerReceipt = SmaBuildReceipt(ResponseXml, request.LogPath);
			response.PrintHeader = 0;
			response.PrintReceipt = 1;
		}

		/// <summary>
		/// Replaces every occurrence of info with info.Length + 5 'x' characters. The length check
		/// is needed because String.Replace throws on an empty search string; an empty info leaves
		/// the text unchanged.
		/// </summary>
		protected string _hideInfoInString(string info, string dataString)
		{
			var value = dataString;
			if (info.Length > 0)
			{
				value = value.Replace(info, new string('x', info.Length + 5));
			}

			return value;
		}

		/// <summary>
		/// French gets the French text; English and any other enum value fall through to the
		/// English text.
		/// </summary>
		protected string _returnMsgOpNotSupport(LanvaliaEftCardLanguage language)
		{
			var message = "";
			switch (language)
			{
				case LanvaliaEftCardLanguage.French:
					message = "OPERATION NON SUPPORTÉE";
					break;

				case LanvaliaEftCardLanguage.English:
				default:
					message = "OPERATION NOT SUPPORTED";
					break;
			}
			return message;
		}

		/// <summary>
		/// Runs activation on a fresh LoySeeMyAppsProcessLoyActivation, which writes
		/// response.SmaTerminalId from its own reply holder. Its ProcessTransaction override never
		/// calls DoProcessTransaction, so this call does not loop back into the retry.
		/// </summary>
		protected bool _getTerminalId(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			LoySeeMyAppsProcessLoyActivation activation = new LoySeeMyAppsProcessLoyActivation();

			return activation.ProcessTransaction(request, response, pipeValues);
		}

		/// <summary>
		/// Starts true. _compileResponse clears it on a terminal-id error, and it is not reset
		/// between calls on the same instance.
		/// </summary>
		protected bool _isTerminalIdValid = true;

		private LoySeeMyAppsResponseXml _responseXml = new LoySeeMyAppsResponseXml();
	}

	public class LoySeeMyAppsProcessLoyActivation : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Sends a TT_INIT query with the configured user id and password, and on success returns
		/// the terminal id in response.SmaTerminalId. If any item is rejected the query is empty,
		/// and the method logs and returns false without contacting the service. The return value
		/// says whether a reply was parsed, not whether activation succeeded.
		/// </summary>
		public override bool ProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool retVal = false;
			int timeOut = 10000; // 10 seconds
			try
			{
				var query = _buildQueryXml(request);
				if (query.Length == 0)
				{
					EftProcessTools.LogToFile("Error: failed in building Activation query!", request.LogPath);
					return false;
				}

				retVal = _makeRequest(query, timeOut, request);
				_compileResponse(request, response, retVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile($"Error: {ex.ToString()}", request.LogPath);
				return false;
			}

			return retVal;
		}

		/// <summary>
		/// Logs the query with LOY_UserId and LOY_UserPw masked, then sends the unmasked query
		/// through the base method. The base method also masks the returned terminal id in the
		/// logged reply.
		/// </summary>
		protected override bool _makeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool ret = false;
			try
			{
				var logQuery = query;

				// hide userId&pw before print it in log.
				logQuery = _hideInfoInString(request.LOY_UserId, logQuery);
				logQuery = _hideInfoInString(request.LOY_UserPw, logQuery);

				LogToFile("SMA #" + request.PipeNumber + " <- " + logQuery, request.LogPath);

				ret = base._makeRequest(query, timeout, request);
			}
			catch (Exception ex)
			{
				LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return ret;
			}

			return ret;
		}

		/// <summary>
		/// A reply that passes the base checks but has no terminalId is still a failure: Result
		/// drops to 0 and the generic error text replaces the message. With an id, the id is stored
		/// and the success text is set. If the base already set Result to 0, its message is kept.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			// Script not process Activation
			if (1 == response.Result)
			{
				string value = ResponseXml.GetResponseValueByTag("terminalId");
				if (value.Length > 0)
				{
					response.SmaTerminalId = value;
				}
				else
				{
					response.Result = 0;
				}
				if (1 == response.Result)
				{
					response.Message = SuccessMessage(request.Language);
				}
				else
				{
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
		}

		/// <summary>
		/// Items are added in turn, and the first rejected one makes the whole query empty, which
		/// the caller treats as a build failure.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml requestXml = new LoySeeMyAppsRequestXml(request, false);
			if (!requestXml.AddQueryXmlReqItem("type", "TT_INIT", request.LogPath))
			{
				return "";
			}

			if (!requestXml.AddQueryXmlReqItem("activationId", request.LOY_UserId, request.LogPath))
			{
				return "";
			}

			if (!requestXml.AddQueryXmlReqItem("password", request.LOY_UserPw, request.LogPath))
			{
				return "";
			}

			return requestXml.QueryString;
		}
	}

	/// <summary>
	/// Gift-card operations, kept apart from the loyalty chain. Requests go to GC_Host1/GC_Port1,
	/// and replies are parsed into a static holder shared by all instances. SendGiftCardTransaction
	/// therefore resets that holder before each request and reads it straight after.
	/// </summary>
	public class GcSeeMyAppsProcess : SmaProcessTools
	{
		/// <summary>
		/// Always succeeds: Result is 1, and the success text is set only for transaction type 32,
		/// otherwise the message is empty. The gift-card host, port, user id, acquirer, log path
		/// and original language are copied into pipeValues.
		/// </summary>
		public bool GiftCardConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool ret = true;

			// Script not process Config

			string message = "";
			if (request.TransactionType == 32) // config
			{
				message = SuccessMessage(request.Language);
			}
			response.Result = Convert.ToInt32(ret);
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.NoPort = request.NoPort;
			response.TransactionType = request.TransactionType;
			response.DeviceModel = request.DeviceModel;

			if (ret)
			{
				pipeValues.AcquirerGC = request.Acquirer;
				pipeValues.Language = request.OriginalLanguage;
				pipeValues.LogPath = request.LogPath;
				pipeValues.GC_Host1 = request.GC_Host1;
				pipeValues.GC_Port1 = request.GC_Port1;
				pipeValues.GC_UserId = request.GC_UserId;
			}

			return ret;
		}

		/// <summary>
		/// Send gift card transaction
		/// </summary>
		public bool SendGiftCardTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			int printReceipt = 1;
			int code = 0;
			bool hasResponse;
			string noTransaction = "";
			int amount = 0;
			int amount2 = 0;
			int cardType = 0;

			// GC_Timeout is in milliseconds; a value of 0 falls back to 10 seconds.
			int timeOut = request.GC_Timeout;

			if (0 == timeOut)
			{
				timeOut = 10000; // 10 seconds
			}

			//FIX CRT_STORE_CARD_DATA_IN_WALLET, remove M from NOCARD
			if (0 == request.NoCard.IndexOf('M'))
			{
				request.NoCard = request.NoCard.Substring(1);
			}

			// Clears the shared reply holder before this request, because every call reads from
			// the same static instance.
			_responseXml.Reset();
			try
			{
				// Only a reply with errorCode 0 counts as a success; no reply or a service error
				// code fails the transaction.
				bool successResponse = true;

				hasResponse = MakeRequest(Build_Query(request), timeOut, request);
				// Success needs a parsed reply whose errorCode text is exactly "0". The switch
				// below can still turn it off when an expected amount does not parse.
				successResponse = hasResponse && _responseXml.GetResponseValueByTag("errorCode") == "0";

				if (hasResponse)
				{
					noTransaction = _responseXml.GetResponseValueByTag("consTransNumber");
					double d;
					switch (request.TransactionType)
					{
						case 49: // Fetch
							printReceipt = 0;
							break;

						case 33: // withdrawl
						case 40:
							// Service amounts come in dollars and are stored in cents, so "12.34"
							// becomes 1234. For withdrawals, amount is the withdrawn sum and
							// amount2 is the balance left afterwards.
							if (double.TryParse(_responseXml.GetResponseValueByTag("amount"), out d))
							{
								amount = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							if (double.TryParse(_responseXml.GetResponseValueByTag("giftBalanceAfter"), out d))
							{
								amount2 = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							break;

						case 39:
						case 47:
						case 48:
							if (double.TryParse(_responseXml.GetResponseValueByTag("amount"), out d))
							{
								amount = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							if (double.TryParse(_responseXml.GetResponseValueByTag("giftBalanceAfter"), out d))
							{
								amount2 = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							break;

						case 35: // Void
						case 67: //CancelActivate
						case 68: //Refund
						case 69: //CancelRefund
							// Voids, cancellations and refunds take the amount from the request,
							// which is already in cents, and read only the remaining balance from
							// the reply.
							amount = request.Amount;
							if (double.TryParse(_responseXml.GetResponseValueByTag("giftBalanceAfter"), out d))
							{
								amount2 = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							break;

						case 34: // balance
							// A balance inquiry puts the balance in amount, and amount2 stays 0.
							if (double.TryParse(_responseXml.GetResponseValueByTag("giftBalance"), out d))
							{
								amount = Convert.ToInt32(d * 100);
							}
							else
							{
								successResponse = false;
							}
							break;

						default:
							break;
					}
				}

				// On failure the message comes from a non-zero errorCode, or from the generic -1
				// text when errorCode is not an integer. When errorCode is "0" but an amount
				// failed to parse, Result is 0 and Message is left as it was.
				if (true == successResponse)
				{
					response.Result = 1;
					response.Message = SuccessMessage(request.Language);
				}
				else
				{
					response.Result = 0;
					int errCode;

					if (int.TryParse(_responseXml.GetResponseValueByTag("errorCode"), out errCode))
					{
						if (0 != errCode)
						{
							response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, errCode, _responseXml.GetResponseValueByTag("errorMessage"));
						}
					}
					else
					{
						response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
					}
				}

				// Total and Amount both carry amount. Code, card type and expiry are always
				// written as 0, 0 and empty.
				response.Acquirer = request.Acquirer;
				response.TransactionType = request.TransactionType;
				response.Code = code;
				response.PrintHeader = 0;
				response.PrintReceipt = printReceipt;
				response.Total = amount;
				response.Amount = amount;
				response.Amount2 = amount2;
				response.NoTransaction = noTransaction;
				response.ExpDate = "";
				response.CardType = cardType;

				// Fetch (49) and calls with no reply get no receipt. Otherwise _buildReceipt fills
				// the receipt and sets PrintReceipt back to 1.
				if ((49 != request.TransactionType) && hasResponse)
				{
					_buildReceipt(request, response);
				}

				// Returns true whenever no exception escapes; the outcome of the transaction is in
				// response.Result.
				return true;
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return false;
			}
		}

		protected void _buildReceipt(IVelbeTecRequest request, IVelbeTecResponse response)
		{
			response.TaggedCustomerReceipt = SmaBuildReceipt(_responseXml, request.LogPath);
			response.PrintHeader = 0;
			response.PrintReceipt = 1;
		}

		private string noAmountAvailable(int language)
		{
			string value = "";

			if (1 == language)
			{
				value = "NO AMOUNT AVAILABLE";
			}
			else if (0 == language)
			{
				value = "AUCUN MONTANT DISPONIBLE";
			}

			return value;
		}

		private string badCardType(int language)
		{
			string value = "";

			if (1 == language)
			{
				value = "BAD CARD TYPE";
			}
			else if (0 == language)
			{
				value = "MAUVAIS TYPE DE CARTE";
			}

			return value;
		}

		/// <summary>
		/// Build a gift card XML request to gateway
		/// </summary>
		public string Build_Query(IVelbeTecRequest request)
		{
			// The amount in cents becomes a dollar string: 1234 gives "12.34" and 1200 gives "12",
			// because the default double format drops trailing zeros. The string is then passed
			// through ReplaceCommaByDot. Card data is left out for Fetch (49). The load, withdraw
			// and withdraw-refund types carry the amount, while voids, cancellations and refunds
			// send the original transaction number instead.
			LoySeeMyAppsRequestXml requestXml = new LoySeeMyAppsRequestXml(request, true);

			string amount = (request.Amount / 100.0).ToString();

			amount = ReplaceCommaByDot(amount);

			// Common
			requestXml.AddQueryXmlReqItem("type", GetSmaTransactionType(request), request.LogPath);
			requestXml.AddQueryXmlReqItem("terminalId", request.GC_UserId, request.LogPath);
			requestXml.AddQueryXmlReqItem("cashierId", request.NoEmployee, request.LogPath);

			if (request.TransactionType != 49)
			{
				requestXml.AddQueryXmlReqItem("hardwareType", "C", request.LogPath);
				requestXml.AddQueryXmlReqItem("hardwareInfo", request.NoCard, request.LogPath);// track1/track2
			}

			if ((request.TransactionType == 47) || (request.TransactionType == 39))
			{
				requestXml.AddQueryXmlReqItem("amount", amount, request.LogPath);
			}

			if ((request.TransactionType == 33) || (request.TransactionType == 40))
			{
				requestXml.AddQueryXmlReqItem("amount", amount, request.LogPath);
				requestXml.AddQueryXmlReqItem("giftWithdrawMode", 2, request.LogPath);
			}

			if (request.TransactionType == 48) //WithdrawRefund
			{
				requestXml.AddQueryXmlReqItem("amount", amount, request.LogPath);
			}

			if ((request.TransactionType == 35) || (request.TransactionType == 67) || (request.TransactionType == 68) || (request.TransactionType == 69))
			{
				requestXml.AddQueryXmlReqItem("transNumber", request.NoTransaction, request.LogPath);
			}

			return requestXml.QueryString;
		}

		/// <summary>
		/// Maps the transaction type to the service code. Load types 39 and 47 share TT_GCLOAD,
		/// withdraw types 33 and 40 share TT_GCWITH, and the four cancel-like types all become
		/// TT_VOID. Any other type gives an empty string, which Build_Query still sends as the type
		/// item.
		/// </summary>
		private string GetSmaTransactionType(IVelbeTecRequest request)
		{
			string ret;

			try
			{
				switch (request.TransactionType)
				{
					case 49:
						ret = "TT_FETCHTO";
						break;
					case 34:
						ret = "TT_BALINQ";
						break;
					case 39:
					case 47:
						ret = "TT_GCLOAD";
						break;
					case 48:
						ret = "TT_GCWREF";
						break;
					case 33:
					case 40: //Withdraw partial
						ret = "TT_GCWITH";
						break;
					case 35:
					case 67:
					case 68:
					case 69:
						ret = "TT_VOID";
						break;
					default:
						ret = "";
						break;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Error with " + request.TransactionType + ": " + ex.ToString(), request.LogPath);
				ret = "";
			}

			return ret;
		}

		/// <summary>
		/// Logs the query with GC_UserId masked, and the card number too when it is present, each
		/// by five more 'x' characters than its length. It then sends the unmasked query and
		/// returns whether the reply parses into the shared holder. An exception whose message
		/// starts with "LNG" is parsed the same way and its parse result is returned; the loyalty
		/// _makeRequest returns false in that case instead.
		/// </summary>
		public static bool MakeRequest(string query, int timeout, IVelbeTecRequest request)
		{
			bool ret = false;
			try
			{
				var requestQuery = query;

				// hide GC_UserId(terminalID) and card data before print it in log.
				var terminalID = request.GC_UserId;
				var hiddenIDQuery = requestQuery.Replace(terminalID, new string('x', terminalID.Length + 5));
				if (!String.IsNullOrEmpty(request.NoCard))
				{
					hiddenIDQuery = hiddenIDQuery.Replace(request.NoCard, new string('x', request.NoCard.Length + 5));
				}
				LogToFile("SMA #" + request.PipeNumber + " <- " + hiddenIDQuery, request.LogPath);

				string response = SocketExtensions.CreateRequest(requestQuery, request.GC_Host1, request.GC_Port1, timeout);

				LogToFile("SMA #" + request.PipeNumber + " -> " + response, request.LogPath);

				ret = _responseXml.Init(response, request.LogPath);

				return ret;
			}
			catch (Exception ex)
			{
				if ("LNG" == ex.Message.Substring(0, 3)) // Language message
				{
					var message = ex.Message;

					ret = _responseXml.Init(message, request.LogPath);
					LogToFile("SMA -> " + ex.Message, request.LogPath);
					return ret;
				}

				LogToFile("***Error: " + ex.ToString(), request.LogPath);
				return ret;
			}
		}

		/// <summary>
		/// Static, so one holder serves every instance and the static MakeRequest, and each request
		/// overwrites what the previous one left.
		/// </summary>
		private static LoySeeMyAppsResponseXml _responseXml = new LoySeeMyAppsResponseXml();
	}

	internal class LoySeeMyAppsProcessLoyBalance : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Runs inside the base ProcessTransaction, so a terminal-id error in the reply triggers
		/// activation and one retry of this method. The base call removes the leading 'M' before
		/// the card number is put in the query and masked in the log. The return value says whether
		/// a reply was parsed.
		/// </summary>
		public override bool DoProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool retVal = false;
			int timeOut = 10000; // 10 seconds
			try
			{
				// Process
				base.DoProcessTransaction(request, response, pipeValues);

				string query = _buildQueryXml(request);
				if (query.Length == 0)
				{
					EftProcessTools.LogToFile("Error: failed in building \"Balance inquiry\" query!", request.LogPath);
					return false;
				}

				var logQuery = query;
				logQuery = _hideInfoInString(request.TerminalId, logQuery);
				logQuery = _hideInfoInString(request.NoCard, logQuery);
				LogToFile("SMA #" + request.PipeNumber + " <- " + logQuery, request.LogPath);

				retVal = _makeRequest(query, timeOut, request);
				_compileResponse(request, response, retVal);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("Error: " + ex.ToString(), request.LogPath);
				return retVal;
			}

			return retVal;
		}

		/// <summary>
		/// Sends request.TerminalId, which ProcessTransaction replaces after activation. Any
		/// rejected item makes the query empty.
		/// </summary>
		protected string _buildQueryXml(IVelbeTecRequest request)
		{
			LoySeeMyAppsRequestXml requestXml = new LoySeeMyAppsRequestXml(request, true);
			if (!requestXml.AddQueryXmlReqItem("type", "TT_BALINQ", request.LogPath))
			{
				return "";
			}
			if (!requestXml.AddQueryXmlReqItem("hardwareType", "C", request.LogPath))
			{
				return "";
			}
            if (!requestXml.AddQueryXmlReqItem("hardwareInfo", request.NoCard, request.LogPath))
			{
				return "";
			}
			if (!requestXml.AddQueryXmlReqItem("terminalId", request.TerminalId, request.LogPath))
			{
				return "";
			}

			return requestXml.QueryString;
		}

		/// <summary>
		/// On an accepted reply, pointsBalanceValue is a dollar value stored in cents in both
		/// LoyPtsAvailableDollars and LoyPtsTotal, so "7.5" gives 750. pointsBalance is the point
		/// count. Both must parse for success and a receipt; otherwise Result becomes 0 with the
		/// generic text. LoyRedeemable is set to 1 either way.
		/// </summary>
		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			// Script not process balance
			if (1 == response.Result)
			{
				bool noParserError = true;

				string ptsValue = ResponseXml.GetResponseValueByTag("pointsBalanceValue");
				double ptsRestValueDollars = 0.0;
				if (double.TryParse(ptsValue, out ptsRestValueDollars))
				{
					response.LoyPtsAvailableDollars = Convert.ToInt32(ptsRestValueDollars * 100);
					response.LoyPtsTotal = response.LoyPtsAvailableDollars;
				}
				else
				{
					noParserError = false;
				}

				int ptsRestAvailable;
				if (int.TryParse(ResponseXml.GetResponseValueByTag("pointsBalance"), out ptsRestAvailable))
				{
					response.LoyPtsAvailable = ptsRestAvailable;
				}
				else
				{
					noParserError = false;
				}

				response.LoyRedeemable = 1;

				if (noParserError)
				{
					response.Message = SuccessMessage(request.Language);
					_buildReceipt(request, response);
				}
				else
				{
					response.Result = 0;
					response.Message = SmaErrorMessage((LanvaliaEftCardLanguage)request.Language, -1, "");
				}
			}
		}
	}

	internal class LoySeeMyAppsProcessLoyNotSupportOp : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Passes false as hasReponse, so the base sets Result to 0; the communication-error text
		/// is then replaced by the not-supported text. Returns false without contacting the
		/// service.
		/// </summary>
		public override bool ProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool bRet = false;
			try
			{
				_compileResponse(request, response, bRet);
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile($"Error: {ex.ToString()}", request.LogPath);
				return false;
			}

			return bRet;
		}

		protected override void _compileResponse(IVelbeTecRequest request, IVelbeTecResponse response, bool hasReponse)
		{
			base._compileResponse(request, response, hasReponse);

			response.Message = _returnMsgOpNotSupport((LanvaliaEftCardLanguage)request.Language);
		}
	}

	public class LoySeeMyAppsProcessLoyConfig : LoySeeMyAppsProcessLoy
	{
		/// <summary>
		/// Always sets Result to 1. The success text is set only for type 51 with language 1 or 0;
		/// otherwise the message is empty. The loyalty host, user id, password, branch, acquirer,
		/// log path and original language are copied into pipeValues.
		/// </summary>
		public override bool ProcessTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool ret = true;

			// Script not process Config

			string message = "";
			if (request.TransactionType == 51) // config
			{
				if (1 == request.Language)
				{
					message = "SUCCESS";
				}
				else if (0 == request.Language)
				{
					message = "SUCCÈS";
				}
			}
			response.Result = Convert.ToInt32(ret);
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.NoPort = request.NoPort;
			response.TransactionType = request.TransactionType;
			response.DeviceModel = request.DeviceModel;

			if (ret)
			{
				pipeValues.AcquirerLoy = request.Acquirer;
				pipeValues.Language = request.OriginalLanguage;
				pipeValues.LogPath = request.LogPath;
				pipeValues.LOY_Host1 = request.LOY_Host1;
				pipeValues.LOY_UserId = request.LOY_UserId;
				pipeValues.LOY_UserPw = request.LOY_UserPw;
				pipeValues.LOY_Branch = request.LOY_Branch;
			}

			return ret;
		}
	}
}
