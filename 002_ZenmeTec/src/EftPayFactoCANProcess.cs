/*
 * Sends card transactions and batch closes to a payment gateway over HTTP and turns the gateway's
 * JSON replies into the fields and receipts of a response object. SendTransaction picks an
 * endpoint and a query builder from request.TransactionType, posts them through PostRequest, and
 * then reads amounts, card data and the approval code from the reply. Sales, pre-authorizations,
 * refunds and voids get three JSON receipts from MakeReceipt; a batch close gets a merchant-only
 * receipt from MakeCloseBatch. The last batch number is kept in pipeValues.NoBatch and in an INI
 * file keyed by pipe name, so a later batch close can find it. activeLogPath is set at the start
 * of SendTransaction and is where the instance helpers log, and messages are French when Language
 * is 0 and English when it is 1.
 */
using System;
using System.Globalization;

namespace ZenmeTec
{
	public class EftPayFactoCANProcess : EftProcessTools
	{
		/// <summary>
		/// Log file path for the instance helpers (MakeReceipt and the code lookups). It is empty
		/// until SendTransaction copies request.LogPath into it, so those helpers log correctly
		/// only after SendTransaction has started.
		/// </summary>
		private string activeLogPath = "";

		/// <summary>
		/// Performs no I/O and always succeeds. It echoes the request's identity fields into
		/// response and copies the session settings into pipeValues, which is the per-pipe state
		/// that lives across calls. SendTransaction calls it first and later overwrites most of the
		/// response fields it sets here, but NoPort is left as set here.
		/// </summary>
		public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool success = true;
			string message = string.Empty;
			// Language 0 selects French and 1 selects English. Any other value leaves the message
			// empty, and the same rule applies to every bilingual text in this class.
			if (request.Language == 0)
			{
				message = "OUVERTURE DU PORT OK";
			}
			else if (request.Language == 1)
			{
				message = "OPEN PORT OK";
			}
			// Convert.ToInt32(true) is 1, so Result is 1 on success and 0 otherwise. The rest of
			// the class uses the same convention.
			response.Result = Convert.ToInt32(success);
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.NoPort = request.NoPort;
			response.TransactionType = request.TransactionType;
			response.DeviceModel = request.DeviceModel;
			// success is always true at this point, so pipeValues is refreshed on every call. This
			// includes TransactionTime, which is stamped with the local clock.
			if (success)
			{
				pipeValues.Acquirer = request.Acquirer;
				pipeValues.NoDevice = request.NoDevice;
				pipeValues.Timeout = request.Timeout;
				pipeValues.CommunicationType = request.CommunicationType;
				pipeValues.Language = request.Language;
				pipeValues.PrintOnPOS = request.PrintOnPOS;
				pipeValues.Authorization = request.Authorization;
				pipeValues.NoMerchant = request.NoMerchant;
				pipeValues.CfgAddressA = request.CfgAddressA;
				pipeValues.CurrencyCode = request.CurrencyCode;
				pipeValues.Username = request.Username;
				pipeValues.TransactionTime = DateTime.Now;
			}
			return success;
		}

		/// <summary>
		/// Like OpenPort, it does no I/O and always reports success. It fills the response with the
		/// request's identity fields but leaves pipeValues unchanged, and unlike OpenPort it does
		/// not echo NoPort.
		/// </summary>
		public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool success = true;
			string message = string.Empty;
			if (request.Language == 0)
			{
				message = "FERMETURE DU PORT OK";
			}
			else if (request.Language == 1)
			{
				message = "CLOSE PORT OK";
			}
			response.Result = Convert.ToInt32(success);
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.TransactionType = request.TransactionType;
			response.DeviceModel = request.DeviceModel;
			return success;
		}

		/// <summary>
		/// Runs one request end to end and always returns true. The real outcome is in
		/// response.Result (1 when approved, 0 otherwise) and response.Message. Amounts from the
		/// gateway are whole cents, and every path ends by writing the same set of response fields
		/// at the bottom, so locals that were never set are reported as zero or empty.
		/// </summary>
		public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			// adjustmentTotal is tip plus cashback plus surcharge, and netAmount is the gateway
			// total minus that sum. They are reported as Amount2 and Amount, and Total keeps the
			// gross figure.
			int adjustmentTotal = 0;
			int netAmount = 0;
			int tipFlag = 0;
			int tipAmount = 0;
			int cashbackAmount = 0;
			int surchargeAmount = 0;
			int totalAmount = 0;
			int status = 0;
			int cardBrand = 0;
			string noTransaction = string.Empty;
			int noBatch = 0;
			string last4 = string.Empty;
			string message = string.Empty;
			string receiptCustomer = string.Empty;
			string receiptMerchant = string.Empty;
			string receiptShort = string.Empty;
			// The INI file keeps the last batch number under the pipe name, so it survives
			// restarts. Case 13 falls back to it when neither the request nor pipeValues holds a
			// batch number.
			IniFile iniFile = new IniFile("Miriren.ini");
			ZenmeTec.PayFactoCAN.Utils.Json.Response payFactoResponse = null;
			// This must be set before MakeReceipt or any code lookup runs, because they log to
			// activeLogPath and not to request.LogPath.
			activeLogPath = request.LogPath;
			// The default message assumes success. The failure branches below replace it.
			if (request.Language == 0)
			{
				message = "SUCCÈS";
			}
			else if (request.Language == 1)
			{
				message = "SUCCESS";
			}
			// OpenPort also refreshes pipeValues with this request's settings before anything is
			// posted.
			if (OpenPort(request, response, pipeValues))
			{
				// Type codes handled here: 1 purchase, 5 pre-authorization, 2 refund, 24 and 29
				// void, 6 refund, 13 batch close, 19 recover. A code not listed posts nothing and
				// returns Result 0.
				switch (request.TransactionType)
				{
				// These five types share the reply handling below. Only the endpoint and the query
				// builder differ, and a pre-authorization reuses the purchase query.
				case 1:
				case 2:
				case 5:
				case 24:
				case 29:
					if (request.TransactionType == 1)
					{
						payFactoResponse = PostRequest(Purchase_Transaction(request), Build_Purchase_Query(request), request);
					}
					else if (request.TransactionType == 5)
					{
						payFactoResponse = PostRequest(PreAuth_Transaction(request), Build_Purchase_Query(request), request);
					}
					else if (request.TransactionType == 2)
					{
						payFactoResponse = PostRequest(Refund_Transaction(request), Build_Refund_Query(request), request);
					}
					else if (request.TransactionType == 24 || request.TransactionType == 29)
					{
						payFactoResponse = PostRequest(Void_Transaction(request), Build_Void_Query(request), request);
					}
					// A null reply means PostRequest failed before it could build a Response. An
					// empty Response, which PostRequest returns for an empty or unparseable body,
					// is not null and is handled in the next test.
					if (payFactoResponse != null)
					{
						// A reply with no ReturnCode, such as the empty Response that comes from a
						// blank or unparseable body, counts as a communication error and not as a
						// decline.
						if (payFactoResponse.ReturnCode != null)
						{
							// Only "00" is an approval. Any other code keeps the default message
							// unless the gateway sends a description; for example, a description
							// "DECLINED" with code "05" becomes "DECLINED (05)".
							if (payFactoResponse.ReturnCode.Trim() == "00")
							{
								status = 1;
							}
							else
							{
								status = 0;
								if (payFactoResponse.ErrorDescription != null && payFactoResponse.ErrorDescription.Trim() != "")
								{
									message = payFactoResponse.ErrorDescription.Trim() + " (" + payFactoResponse.ReturnCode.Trim() + ")";
								}
							}
						}
						else
						{
							status = 0;
							if (request.Language == 0)
							{
								message = "ERREUR DE COMMUNICATION";
							}
							else if (request.Language == 1)
							{
								message = "COMMUNICATION ERROR";
							}
						}
						// The fields below are read even when the transaction was declined, so the
						// response carries whatever numbers the gateway returned, and a receipt is
						// still built.
						if (payFactoResponse.TransactionNumber != null && payFactoResponse.TransactionNumber.Trim() != "")
						{
							noTransaction = payFactoResponse.TransactionNumber.Trim();
						}
						if (payFactoResponse.Amount != null && payFactoResponse.Amount.Trim() != "")
						{
							// Amount strings are integer cents. Convert.ToInt32 throws
							// FormatException on non-numeric text, and nothing in SendTransaction
							// catches it, so it reaches the caller.
							totalAmount = Convert.ToInt32(payFactoResponse.Amount);
						}
						if (payFactoResponse.TipAmount != null && payFactoResponse.TipAmount.Trim() != "")
						{
							tipAmount = Convert.ToInt32(payFactoResponse.TipAmount);
						}
						if (payFactoResponse.CashbackAmount != null && payFactoResponse.CashbackAmount.Trim() != "")
						{
							cashbackAmount = Convert.ToInt32(payFactoResponse.CashbackAmount);
						}
						if (payFactoResponse.SurchargeAmount != null && payFactoResponse.SurchargeAmount.Trim() != "")
						{
							surchargeAmount = Convert.ToInt32(payFactoResponse.SurchargeAmount);
						}
						if (payFactoResponse.SurchargeAmount != null && payFactoResponse.SurchargeAmount.Trim() != "")
						{
							surchargeAmount = Convert.ToInt32(payFactoResponse.SurchargeAmount);
						}
						// Only the last four characters are kept; for example, "************1234"
						// gives "1234". A card number shorter than four characters leaves Last4
						// empty.
						if (payFactoResponse.CardNumber != null && payFactoResponse.CardNumber.Trim() != "" && payFactoResponse.CardNumber.Trim().Length >= 4)
						{
							last4 = payFactoResponse.CardNumber.Trim();
							last4 = last4.Substring(last4.Length - 4);
						}
						// The batch number goes to three places: the local for the response,
						// pipeValues for later calls in this process, and the INI file under the
						// pipe name for later sessions. Case 13 reads them back in the order
						// request, pipeValues, INI.
						if (payFactoResponse.BatchNumber != null && payFactoResponse.BatchNumber.Trim() != "")
						{
							noBatch = Convert.ToInt32(payFactoResponse.BatchNumber);
							pipeValues.NoBatch = noBatch;
							iniFile.Write(request.PipeName, payFactoResponse.BatchNumber);
						}
						// Worked example: Amount "2500", TipAmount "300", no cashback or surcharge
						// gives adjustmentTotal 300 and netAmount 2200.
						adjustmentTotal = tipAmount + cashbackAmount + surchargeAmount;
						netAmount = totalAmount - adjustmentTotal;
						// tipFlag is 1 whenever the tip is at least cashback plus surcharge, and
						// that includes the case where all three are zero, since 0 >= 0. A tip of
						// 100 with a surcharge of 200 leaves it at 0.
						if (tipAmount >= cashbackAmount + surchargeAmount)
						{
							tipFlag = 1;
						}
						if (payFactoResponse.CardType != null && payFactoResponse.CardType.Trim() != "")
						{
							// The one-letter card code becomes the card brand enum, and its
							// integer value is what response.CardBrand reports.
							cardBrand = (int)GetCustomerCardType(payFactoResponse.CardType.Trim());
						}
						if (payFactoResponse.LanguageCode != null && payFactoResponse.LanguageCode.Trim() != "")
						{
							GetLanguage(payFactoResponse.LanguageCode.Trim());
						}
						// netAmount, not the gross total, is passed as the amount to print.
						// MakeReceipt prints the gross TOTAL on its own line only when a tip,
						// cashback or surcharge is present.
						MakeReceipt(payFactoResponse, request, noTransaction, request.Language, netAmount, out receiptCustomer, out receiptMerchant, out receiptShort);
					}
					else
					{
						// With no reply object at all, nothing is printed, and the amounts stay
						// zero.
						status = 0;
						if (request.Language == 0)
						{
							message = "ERREUR DE COMMUNICATION";
						}
						else if (request.Language == 1)
						{
							message = "COMMUNICATION ERROR";
						}
					}
					break;
				case 6:
					payFactoResponse = PostRequest(Refund_Transaction(request), Build_Refund_Query(request), request);
					break;
				// The batch to close is resolved in order: a nonzero request.NoBatch, then
				// pipeValues.NoBatch, then the INI value for this pipe. If all are empty or zero,
				// NoBatch stays 0 and the query sends "0000".
				case 13:
					if (request.NoBatch == 0)
					{
						if (pipeValues.NoBatch != 0)
						{
							request.NoBatch = pipeValues.NoBatch;
						}
						else
						{
							// noTransaction holds the INI text here, and that text is what
							// response.NoTransaction reports for a batch close.
							noTransaction = iniFile.Read(request.PipeName);
							if (noTransaction.Trim() != "")
							{
								// This throws FormatException if the INI value is not a whole
								// number. Nothing here catches it.
								request.NoBatch = Convert.ToInt32(iniFile.Read(request.PipeName));
							}
						}
					}
					payFactoResponse = PostRequest(CloseBatch_Transaction(request), Build_CloseBatch_Query(request), request);
					if (payFactoResponse != null)
					{
						// The batch close reports its outcome in OperationStatus, not ReturnCode.
						// A null OperationStatus, for example from an empty or unparseable body,
						// is reported as a batch error.
						if (payFactoResponse.OperationStatus != null && payFactoResponse.OperationStatus.Trim() == "00")
						{
							status = 1;
						}
						else
						{
							status = 0;
							// Unlike the transaction branch, the gateway's description is used
							// without the code appended. The localized batch text is used only
							// when there is no description.
							if (payFactoResponse.ErrorDescription != null && payFactoResponse.ErrorDescription.Trim() != "")
							{
								message = payFactoResponse.ErrorDescription.Trim();
							}
							else if (request.Language == 0)
							{
								message = "ERREUR DE LOT";
							}
							else if (request.Language == 1)
							{
								message = "BATCH ERROR";
							}
						}
						// The batch receipt is built even when the close failed. MakeCloseBatch
						// writes lines only when request.NoBatch, which was resolved above, is
						// nonzero.
						MakeCloseBatch(payFactoResponse, request, request.Language, out receiptMerchant);
					}
					else
					{
						// A null reply here also leaves the merchant receipt empty.
						status = 0;
						if (request.Language == 0)
						{
							message = "ERREUR DE COMMUNICATION";
						}
						else if (request.Language == 1)
						{
							message = "COMMUNICATION ERROR";
						}
					}
					break;
				case 19:
					payFactoResponse = PostRequest(State_Transaction(request), Build_State_Query(request), request);
					break;
				}
			}
			else
			{
				status = 0;
				if (request.Language == 0)
				{
					message = "ERREUR DE COMMUNICATION";
				}
				else if (request.Language == 1)
				{
					message = "COMMUNICATION ERROR";
				}
			}
			// Every path reaches this block. PrintReceipt and PrintHeader are always 1, and
			// ReportDetail repeats the merchant receipt.
			response.Acquirer = request.Acquirer;
			response.TransactionType = request.TransactionType;
			response.NoTransaction = noTransaction;
			response.DeviceModel = request.DeviceModel;
			response.PrintReceipt = 1;
			response.Result = status;
			response.Message = message;
			response.Amount = netAmount;
			response.Total = totalAmount;
			response.Amount2 = adjustmentTotal;
			response.Tip = tipFlag;
			response.CustomerReceipt = receiptCustomer;
			response.MerchantReceipt = receiptMerchant;
			response.CustomerShortReceipt = receiptShort;
			response.ReportDetail = receiptMerchant;
			response.CardBrand = cardBrand;
			response.PrintHeader = 1;
			response.NoBatch = noBatch;
			response.Last4 = last4;
			return true;
		}

		/// <summary>
		/// Each endpoint helper joins a fixed gateway path to the base address in
		/// request.CfgAddressA through CreateRequest. The string it returns is the URL that
		/// PostRequest posts to.
		/// </summary>
		private string Purchase_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/purchase", request.CfgAddressA);
		}

		private string PreAuth_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/preAuthorization", request.CfgAddressA);
		}

		private string Completion_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/completion", request.CfgAddressA);
		}

		private string Refund_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/refund", request.CfgAddressA);
		}

		private string Void_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/void", request.CfgAddressA);
		}

		private string CloseBatch_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/closeBatch", request.CfgAddressA);
		}

		private string TotalBatch_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/totalBatch", request.CfgAddressA);
		}

		private string State_Transaction(IVelbeTecRequest request)
		{
			return PayFactoCAN.Utils.Http.Client.CreateRequest("/v1/recover", request.CfgAddressA);
		}

		/// <summary>
		/// Deserializes a gateway reply. A null or empty body, or one that fails to parse, returns
		/// a new T with default properties instead of null; parse errors are logged first. Null
		/// JSON values and unknown members are ignored, so extra fields in a reply do not cause a
		/// failure.
		/// </summary>
		private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
		{
			Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings
			{
				NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
				MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
			};
			if (string.IsNullOrEmpty(json_data))
			{
				return new T();
			}
			try
			{
				return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json_data, settings);
			}
			catch (Exception ex)
			{
				LogToFile("***Error: " + ex.Message, logPath);
				return new T();
			}
		}

		/// <summary>
		/// Builds a form-style query with fixed-width fields. NoCheck is padded to 12 digits,
		/// Amount to 11 and NoEmployee to 8, so an Amount of 2500 is sent as "00000002500". Card
		/// fields are sent as runs of spaces (8, 1, 40 and 4) with InputType=N, and currency is
		/// fixed to CAD. All values are joined as they are, with no URL encoding.
		/// </summary>
		public static string Build_Purchase_Query(IVelbeTecRequest request)
		{
			string invoiceNumber = request.NoCheck.ToString("000000000000");
			string amount = request.Amount.ToString("00000000000");
			string operatorId = request.NoEmployee.ToString("00000000");
			// "F" for 0 and "E" for 1. Any other language gives an empty LanguageCode value.
			string languageCode = GetLanguageCode(request.Language);
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&CustomerNumber=" + new string(' ', 8) + "&InvoiceNumber=" + invoiceNumber + "&InputType=N&CardType=" + new string(' ', 1) + "&CardNumber=" + new string(' ', 40) + "&ExpirationDate=" + new string(' ', 4) + "&MerchantTerminalNumber=" + request.NoDevice + "&LanguageCode=" + languageCode + "&CurrencyCode=CAD&OperatorID=" + operatorId + "&Amount=" + amount;
		}

		/// <summary>
		/// Uses NoCheck as both the invoice and the original invoice, and NoTransaction as both the
		/// original transaction number and the authorization number.
		/// </summary>
		public static string Build_Completion_Query(IVelbeTecRequest request)
		{
			string invoiceNumber = request.NoCheck.ToString("000000000000");
			string amount = request.Amount.ToString("00000000000");
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&CustomerNumber=" + new string(' ', 8) + "&InvoiceNumber=" + invoiceNumber + "&OriginalInvoiceNumber=" + invoiceNumber + "&OriginalTransactionNumber=" + request.NoTransaction + "&OriginalAuthorizationNumber=" + request.NoTransaction + "&Amount=" + amount;
		}

		/// <summary>
		/// Sends the same fields in the same layout as the purchase query. Only the endpoint it is
		/// posted to marks it as a refund.
		/// </summary>
		public static string Build_Refund_Query(IVelbeTecRequest request)
		{
			string invoiceNumber = request.NoCheck.ToString("000000000000");
			string amount = request.Amount.ToString("00000000000");
			string operatorId = request.NoEmployee.ToString("00000000");
			string languageCode = GetLanguageCode(request.Language);
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&CustomerNumber=" + new string(' ', 8) + "&InvoiceNumber=" + invoiceNumber + "&InputType=N&CardType=" + new string(' ', 1) + "&CardNumber=" + new string(' ', 40) + "&ExpirationDate=" + new string(' ', 4) + "&MerchantTerminalNumber=" + request.NoDevice + "&LanguageCode=" + languageCode + "&CurrencyCode=CAD&OperatorID=" + operatorId + "&Amount=" + amount;
		}

		/// <summary>
		/// Points to the transaction being voided through OriginalInvoiceNumber (from NoCheck) and
		/// OriginalTransactionNumber (from NoTransaction). It carries no card fields and no
		/// currency.
		/// </summary>
		public static string Build_Void_Query(IVelbeTecRequest request)
		{
			string invoiceNumber = request.NoCheck.ToString("000000000000");
			string amount = request.Amount.ToString("00000000000");
			string operatorId = request.NoEmployee.ToString("00000000");
			string languageCode = GetLanguageCode(request.Language);
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&CustomerNumber=" + new string(' ', 8) + "&OriginalInvoiceNumber=" + invoiceNumber + "&OriginalTransactionNumber=" + request.NoTransaction + "&InputType=N&LanguageCode=" + languageCode + "&OperatorID=" + operatorId + "&Amount=" + amount;
		}

		public static string Build_TotalBatch_Query(IVelbeTecRequest request)
		{
			string batchNumber = string.Format(request.NoTransaction, "0000");
			string operatorId = request.NoEmployee.ToString("00000000");
			batchNumber = "0005";
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&MerchantTerminalNumber=" + request.NoDevice + "&BatchNumber=" + batchNumber + "&OperatorID=" + operatorId;
		}

		/// <summary>
		/// NoBatch is padded to four digits; for example, 12 becomes "0012". SendTransaction
		/// resolves NoBatch before calling this, and a batch number above 9999 is sent unpadded at
		/// its full length.
		/// </summary>
		public static string Build_CloseBatch_Query(IVelbeTecRequest request)
		{
			string batchNumber = request.NoBatch.ToString("0000");
			string operatorId = request.NoEmployee.ToString("00000000");
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&MerchantTerminalNumber=" + request.NoDevice + "&BatchNumber=" + batchNumber + "&OperatorID=" + operatorId;
		}

		/// <summary>
		/// The recover query always sends twelve zeros as the original transaction number.
		/// </summary>
		public static string Build_State_Query(IVelbeTecRequest request)
		{
			string originalTransactionNumber = "000000000000";
			return "CompanyNumber=" + request.Username + "&MerchantNumber=" + request.NoMerchant + "&CustomerNumber=" + new string(' ', 8) + "&OriginalTransactionNumber=" + originalTransactionNumber;
		}

		/// <summary>
		/// Posts one query and returns the parsed reply. The outgoing query and the reply are
		/// logged with every occurrence of NoMerchant replaced by the same number of 'x'
		/// characters; for example, "123456" becomes "xxxxxx". When NoMerchant is empty, the query
		/// is not logged and the reply is logged unmasked.
		/// </summary>
		public static ZenmeTec.PayFactoCAN.Utils.Json.Response PostRequest(string requestUrl, string query, IVelbeTecRequest request)
		{
			string content = "";
			string responseText = "";
			ZenmeTec.PayFactoCAN.Utils.Json.Response response = null;
			try
			{
				string logText = query;
				// A null NoMerchant throws here, before anything is posted. The catch below then
				// handles it.
				if (request.NoMerchant.Length > 0)
				{
					logText = logText.Replace(request.NoMerchant, new string('x', request.NoMerchant.Length));
					LogToFile("PF #" + request.PipeNumber.ToString() + " <- " + logText, request.LogPath);
				}
				// request.Authorization is sent as the credential for the post. Its exact use is
				// up to CreateRequest's companion, HttpPost.
				responseText = PayFactoCAN.Utils.Http.Client.HttpPost(requestUrl, query, request.Authorization);
				logText = responseText;
				if (request.NoMerchant.Length > 0)
				{
					logText = logText.Replace(request.NoMerchant, new string('x', request.NoMerchant.Length));
					LogToFile("PF #" + request.PipeNumber.ToString() + " -> " + logText, request.LogPath);
				}
				else
				{
					LogToFile("PF #" + request.PipeNumber.ToString() + " -> " + responseText, request.LogPath);
				}
				return _download_serialized_json_data<PayFactoCAN.Utils.Json.Response>(responseText, request.LogPath);
			}
			catch (Exception ex)
			{
				// Because content is still empty here, the helper returns a new empty Response.
				// The caller then sees a null ReturnCode and reports a communication error, and
				// null comes back only if this inner block itself throws.
				try
				{
					LogToFile("PF #" + request.PipeNumber.ToString() + " -> " + content, request.LogPath);
					response = _download_serialized_json_data<PayFactoCAN.Utils.Json.Response>(content, request.LogPath);
				}
				catch
				{
				}
				LogToFile("#" + request.PipeNumber.ToString() + " Error: " + ex.Message, request.LogPath);
				return response;
			}
		}

		/// <summary>
		/// Builds three receipts from one reply: the merchant copy, the cardholder copy, and a
		/// short cardholder copy. Each line is appended through AddLineToTicket, which updates both
		/// the text and a line counter by reference. At the end, each text becomes a JSON object
		/// with LineCount and a Lines array. The merchant copy uses languageMerch; the two
		/// cardholder copies use the reply's language. On any exception, all three outputs stay
		/// empty.
		/// </summary>
		private void MakeReceipt(ZenmeTec.PayFactoCAN.Utils.Json.Response transaction, IVelbeTecRequest request, string cardName, int languageMerch, int transactionAmount, out string receiptCustomer, out string receiptMerchant, out string receiptShort)
		{
			int lineStyle = 0;
			string line = "";
			string value = "";
			string customerText = "";
			string merchantText = "";
			string shortText = "";
			string amountText = "";
			int amountLength = 0;
			bool hasContent = false;
			int endLineNumberCustomer = 0;
			int endLineNumberMerchant = 0;
			int endLineNumberShort = 0;
			int customerLanguage = 0;
			bool hasExtraAmount = false;
			bool needsSignature = false;
			int colonIndex = 0;
			receiptCustomer = "";
			receiptMerchant = "";
			receiptShort = "";
			try
			{
				// "E" maps to English and anything else, including an unknown letter, maps to
				// French. Only a null LanguageCode falls back to the merchant's language.
				if (transaction.LanguageCode != null)
				{
					customerLanguage = GetLanguage(transaction.LanguageCode.Trim());
				}
				else
				{
					customerLanguage = languageMerch;
				}
				// Both values are needed, because the terminal and sequence numbers share one line
				// of 40 columns.
				if (transaction.BankTerminalNumber != null && transaction.SequenceNumber != null)
				{
					lineStyle = 0;
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("TID: " + transaction.BankTerminalNumber.Trim(), "SEQ #: " + transaction.SequenceNumber.Trim(), 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("TID: " + transaction.BankTerminalNumber.Trim(), "# SÉQ: " + transaction.SequenceNumber.Trim(), 40);
					}
					// The merchant line must be added before line is rebuilt in the cardholder's
					// language. The customer copy and the short copy then share that rebuilt line.
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("TID: " + transaction.BankTerminalNumber.Trim(), "SEQ #: " + transaction.SequenceNumber.Trim(), 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("TID: " + transaction.BankTerminalNumber.Trim(), "# SÉQ: " + transaction.SequenceNumber.Trim(), 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.TerminalInvoiceNumber != null && transaction.TerminalInvoiceNumber.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.TerminalInvoiceNumber.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("TERMINAL INVOICE #: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("# FACTURE TERMINAL: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("TERMINAL INVOICE #: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("# FACTURE TERMINAL: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.InvoiceNumber != null && transaction.InvoiceNumber.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.InvoiceNumber.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("INVOICE NUMBER: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("NUMÉRO DE FACTURE: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("INVOICE NUMBER: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("NUMÉRO DE FACTURE: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// All three fields must be present. The brand name is localized per copy, the
				// entry method code is printed as it came back in parentheses, and the card number
				// is printed as the gateway returned it.
				if (transaction.CardType != null && transaction.CardNumber != null && transaction.TrxMethod != null)
				{
					lineStyle = 0;
					line = TextWithSpaceBetween(GetCustomerCardBrandFromCode(languageMerch, transaction.CardType.Trim()) + " (" + transaction.TrxMethod.Trim() + ")", transaction.CardNumber.Trim(), 40);
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					line = TextWithSpaceBetween(GetCustomerCardBrandFromCode(customerLanguage, transaction.CardType.Trim()) + " (" + transaction.TrxMethod.Trim() + ")", transaction.CardNumber.Trim(), 40);
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// "0" is skipped as well as empty. The code is passed untrimmed to the lookup, so
				// a padded value falls to the default label.
				if (transaction.AccountType != null && transaction.AccountType.Trim() != "" && transaction.AccountType.Trim() != "0")
				{
					lineStyle = 0;
					value = GetAccountTypeFromCode(languageMerch, transaction.AccountType);
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("ACCOUNT TYPE: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("TYPE COMPTE: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					value = GetAccountTypeFromCode(customerLanguage, transaction.AccountType);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("ACCOUNT TYPE: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("TYPE COMPTE: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// Both numbers are needed, because they share one line.
				if (transaction.AuthorizationNumber != null && transaction.BatchNumber != null)
				{
					lineStyle = 0;
					value = transaction.AuthorizationNumber.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("AUTH #: " + transaction.AuthorizationNumber.Trim(), "BATCH #: " + transaction.BatchNumber.Trim(), 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("# AUTO: " + transaction.AuthorizationNumber.Trim(), "LOT #: " + transaction.BatchNumber.Trim(), 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("AUTH #: " + transaction.AuthorizationNumber.Trim(), "BATCH #: " + transaction.BatchNumber.Trim(), 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("# AUTO: " + transaction.AuthorizationNumber.Trim(), "LOT #: " + transaction.BatchNumber.Trim(), 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// The HTS line does not set hasContent. On its own it does not keep the receipts
				// from being cleared at the end.
				if (transaction.TimeStamp != null && transaction.TimeStamp.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.TimeStamp.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("HTS: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("HTS: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("HTS: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("HTS: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
				}
				if (transaction.TrxDate != null && transaction.TrxDate.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.TrxDate.Trim();
					// Reorders an MMDDYYYY date into YYYY/MM/DD. A value shorter than eight
					// characters throws ArgumentOutOfRangeException, which the outer catch turns
					// into empty receipts.
					value = value.Substring(4, 4) + "/" + value.Substring(0, 2) + "/" + value.Substring(2, 2);
					if (transaction.TrxTime != null)
					{
						line = transaction.TrxTime.Trim();
						// TrxTime is read as HHMMSS and printed as HH:MM:SS. It needs at least six
						// characters, or the same catch empties all three receipts.
						value = value + " " + line.Substring(0, 2) + ":" + line.Substring(2, 2) + ":" + line.Substring(4, 2);
					}
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("DATE/TIME: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("DATE/HEURE: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("DATE/TIME: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("DATE/HEURE: ", value, 40);
					}
					// Date and time go only on the merchant and cardholder copies, not on the
					// short copy.
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.EmvLabel != null && transaction.EmvLabel.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.EmvLabel.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("APP: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("APP: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("APP: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("APP: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.EmvAid != null && transaction.EmvAid.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.EmvAid.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("AID: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("AID: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("AID: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("AID: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.EmvTvr != null && transaction.EmvTvr.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.EmvTvr.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("TVR: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("TVR: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("TVR: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("TVR: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				if (transaction.EmvTsi != null && transaction.EmvTsi.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.EmvTsi.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("TSI: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("TSI: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceBetween("TSI: ", value, 40);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceBetween("TSI: ", value, 40);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// EmvTc is split at its first colon. The label keeps the colon, and the value
				// after it is printed on all three copies without translation. A value with no
				// colon, or a value that is empty or the text "null", prints nothing.
				if (transaction.EmvTc != null && transaction.EmvTc.Trim() != "")
				{
					colonIndex = transaction.EmvTc.IndexOf(":");
					if (colonIndex != -1)
					{
						lineStyle = 0;
						value = transaction.EmvTc.Substring(colonIndex + 1).Trim();
						line = transaction.EmvTc.Substring(0, colonIndex + 1).Trim();
						if (value != "null" && value != "")
						{
							line = TextWithSpaceBetween(line, value, 40);
							AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
							AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
							AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
							hasContent = true;
						}
					}
				}
				// The code is translated per copy: 3 is a refund, 4 or 5 is a void, and anything
				// else is a purchase. A non-numeric code throws in the lookup and empties all
				// three receipts.
				if (transaction.TrxCode != null && transaction.TrxCode.Trim() != "")
				{
					lineStyle = 0;
					line = GetTransactionDescriptionFromCode(languageMerch, transaction.TrxCode.Trim());
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					line = GetTransactionDescriptionFromCode(customerLanguage, transaction.TrxCode.Trim());
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// transactionAmount is netAmount in cents; for example, 2200 becomes 22.00 and
				// prints as "$22.00". Zero or negative amounts print no line. Amount lines use
				// style 3, and the label is sized to 32 minus the amount's length, so the
				// 6-character "$22.00" follows a 26-character label.
				if (transactionAmount != 0)
				{
					lineStyle = 3;
					decimal amount = Convert.ToDecimal(transactionAmount, CultureInfo.InvariantCulture) / 100m;
					if (amount > 0m)
					{
						if (languageMerch == 1)
						{
							// ToString("0.00") follows the current culture, so the decimal
							// separator in the printed amount depends on the machine's culture
							// setting.
							amountText = "$" + amount.ToString("0.00");
							amountLength = amountText.Length;
							line = " AMOUNT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (languageMerch == 0)
						{
							amountText = "$" + amount.ToString("0.00");
							amountLength = amountText.Length;
							line = " MONTANT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						if (customerLanguage == 1)
						{
							amountText = "$" + amount.ToString("0.00");
							amountLength = amountText.Length;
							line = " AMOUNT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (customerLanguage == 0)
						{
							amountText = "$" + amount.ToString("0.00");
							amountLength = amountText.Length;
							line = " MONTANT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
						AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
						hasContent = true;
					}
				}
				// A tip, cashback or surcharge sets hasExtraAmount only when it is above zero.
				// Non-numeric text throws and empties the receipts.
				if (transaction.TipAmount != null && transaction.TipAmount.Trim() != "")
				{
					lineStyle = 3;
					decimal tip = Convert.ToDecimal(transaction.TipAmount, CultureInfo.InvariantCulture) / 100m;
					if (tip > 0m)
					{
						hasExtraAmount = true;
						if (languageMerch == 1)
						{
							amountText = "$" + tip.ToString("0.00");
							amountLength = amountText.Length;
							line = " TIP";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (languageMerch == 0)
						{
							amountText = "$" + tip.ToString("0.00");
							amountLength = amountText.Length;
							line = " POURBOIRE";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						if (customerLanguage == 1)
						{
							amountText = "$" + tip.ToString("0.00");
							amountLength = amountText.Length;
							line = " TIP";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (customerLanguage == 0)
						{
							amountText = "$" + tip.ToString("0.00");
							amountLength = amountText.Length;
							line = " POURBOIRE";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
						AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
						hasContent = true;
					}
				}
				if (transaction.CashbackAmount != null && transaction.CashbackAmount.Trim() != "")
				{
					lineStyle = 3;
					decimal cashback = Convert.ToDecimal(transaction.CashbackAmount, CultureInfo.InvariantCulture) / 100m;
					if (cashback > 0m)
					{
						hasExtraAmount = true;
						if (languageMerch == 1)
						{
							amountText = "$" + cashback.ToString("0.00");
							amountLength = amountText.Length;
							line = " CASHBACK";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (languageMerch == 0)
						{
							amountText = "$" + cashback.ToString("0.00");
							amountLength = amountText.Length;
							line = " RETRAIT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						if (customerLanguage == 1)
						{
							amountText = "$" + cashback.ToString("0.00");
							amountLength = amountText.Length;
							line = " CASHBACK";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (customerLanguage == 0)
						{
							amountText = "$" + cashback.ToString("0.00");
							amountLength = amountText.Length;
							line = " RETRAIT";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
						AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
						hasContent = true;
					}
				}
				if (transaction.SurchargeAmount != null && transaction.SurchargeAmount.Trim() != "")
				{
					lineStyle = 3;
					decimal surcharge = Convert.ToDecimal(transaction.SurchargeAmount, CultureInfo.InvariantCulture) / 100m;
					if (surcharge > 0m)
					{
						hasExtraAmount = true;
						if (languageMerch == 1)
						{
							amountText = "$" + surcharge.ToString("0.00");
							amountLength = amountText.Length;
							line = " SURCHARGE";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (languageMerch == 0)
						{
							amountText = "$" + surcharge.ToString("0.00");
							amountLength = amountText.Length;
							line = " FRAIS SUPP.";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						if (customerLanguage == 1)
						{
							amountText = "$" + surcharge.ToString("0.00");
							amountLength = amountText.Length;
							line = " SURCHARGE";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						else if (customerLanguage == 0)
						{
							amountText = "$" + surcharge.ToString("0.00");
							amountLength = amountText.Length;
							line = " FRAIS SUPP.";
							line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
							line += amountText;
						}
						AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
						AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
						hasContent = true;
					}
				}
				// TOTAL prints the gross Amount only when an extra amount line was printed.
				// Example: Amount 2500 with a tip of 300 gives AMOUNT $22.00, TIP $3.00 and TOTAL
				// $25.00.
				if (transaction.Amount != null && transaction.Amount.Trim() != "" && hasExtraAmount)
				{
					lineStyle = 3;
					decimal total = Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) / 100m;
					if (languageMerch == 1)
					{
						amountText = "$" + total.ToString("0.00");
						amountLength = amountText.Length;
						line = " TOTAL";
						line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
						line += amountText;
					}
					else if (languageMerch == 0)
					{
						amountText = "$" + total.ToString("0.00");
						amountLength = amountText.Length;
						line = " TOTAL";
						line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
						line += amountText;
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						amountText = "$" + total.ToString("0.00");
						amountLength = amountText.Length;
						line = " TOTAL";
						line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
						line += amountText;
					}
					else if (customerLanguage == 0)
					{
						amountText = "$" + total.ToString("0.00");
						amountLength = amountText.Length;
						line = " TOTAL";
						line = TextWithSpaceAtTheEnd(line, 32 - amountLength);
						line += amountText;
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
					hasContent = true;
				}
				// The centered display text goes on all three copies, but like HTS it does not set
				// hasContent.
				if (transaction.ReceiptDisp != null && transaction.ReceiptDisp.Trim() != "")
				{
					lineStyle = 0;
					value = transaction.ReceiptDisp.Trim();
					if (languageMerch == 1)
					{
						line = TextWithSpaceAtTheEnd(value, 40, centered: true);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceAtTheEnd(value, 40, centered: true);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					if (customerLanguage == 1)
					{
						line = TextWithSpaceAtTheEnd(value, 40, centered: true);
					}
					else if (customerLanguage == 0)
					{
						line = TextWithSpaceAtTheEnd(value, 40, centered: true);
					}
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
				}
				// A signature is needed only when the transaction is approved and one of two
				// things holds. Either CvmResults is absent and TrxType is not "D", or the first
				// two characters of CvmResults match one of the six listed codes. The test assigns
				// line as a side effect, and line is reassigned before its next use either way.
				if (transaction.ReturnCode != null && transaction.ReturnCode.Trim() != "" && transaction.ReturnCode.Trim() == "00" && ((transaction.CvmResults == null && transaction.TrxType != "D") || (transaction.CvmResults != null && transaction.CvmResults.Trim().Length >= 2 && ((line = transaction.CvmResults.Trim().Substring(0, 2)) == "03" || line == "05" || line == "43" || line == "45" || line == "1E" || line == "5E"))))
				{
					needsSignature = true;
				}
				// The signature block goes only on the merchant copy, after two blank lines,
				// followed by the cardholder agreement text in the merchant's language.
				if (needsSignature)
				{
					BlankLine(ref merchantText, ref endLineNumberMerchant);
					BlankLine(ref merchantText, ref endLineNumberMerchant);
					line = "X_____________________________________ ";
					lineStyle = 0;
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					hasContent = true;
					if (languageMerch == 1)
					{
						line = TextWithSpaceAtTheEnd("I, THE CARDHOLDER, AGREE TO PAY THE", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						line = TextWithSpaceAtTheEnd("ABOVE TOTAL AMOUNT ACCORDING TO THE", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						line = TextWithSpaceAtTheEnd("CARDHOLDER AGREEMENT.", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceAtTheEnd("J'ACCEPTE DE PAYER LE MONTANT CI-DESSUS", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						line = TextWithSpaceAtTheEnd("SELON LA CONVENTION DE L'ÉMETTEUR DE LA", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
						line = TextWithSpaceAtTheEnd("CARTE.", 40, centered: true);
						AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					}
					hasContent = true;
				}
				// The copy label is the last line of each receipt. With nothing printable, all
				// three texts are cleared, so no receipt is produced.
				if (hasContent)
				{
					lineStyle = 0;
					if (languageMerch == 1)
					{
						line = "MERCHANT COPY";
					}
					else if (languageMerch == 0)
					{
						line = "COPIE DU MARCHAND";
					}
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					lineStyle = 0;
					if (customerLanguage == 1)
					{
						line = "CARDHOLDER COPY";
					}
					else if (customerLanguage == 0)
					{
						line = "COPIE DU CLIENT";
					}
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref customerText, ref endLineNumberCustomer, ref lineStyle, ref line);
					AddLineToTicket(ref shortText, ref endLineNumberShort, ref lineStyle, ref line);
				}
				else
				{
					customerText = "";
					merchantText = "";
					shortText = "";
				}
				// Drops the last character of the accumulated lines, then wraps them with the
				// count kept by AddLineToTicket. Text of length 0 or 1 is returned unwrapped.
				if (customerText.Length > 1)
				{
					customerText = customerText.Substring(0, customerText.Length - 1);
					customerText = "{ \"LineCount\": " + endLineNumberCustomer + ", \"Lines\": [" + customerText + "] }";
				}
				receiptCustomer = customerText;
				if (merchantText.Length > 1)
				{
					merchantText = merchantText.Substring(0, merchantText.Length - 1);
					merchantText = "{ \"LineCount\": " + endLineNumberMerchant + ", \"Lines\": [" + merchantText + "] }";
				}
				receiptMerchant = merchantText;
				if (shortText.Length > 1)
				{
					shortText = shortText.Substring(0, shortText.Length - 1);
					shortText = "{ \"LineCount\": " + endLineNumberShort + ", \"Lines\": [" + shortText + "] }";
				}
				receiptShort = shortText;
			}
			catch (Exception ex)
			{
				// The out parameters were set to empty at entry and are assigned only at the very
				// end, so a failure anywhere above returns three empty receipts.
				LogToFile("Error with: " + ex.ToString(), activeLogPath);
				customerText = "";
				merchantText = "";
				shortText = "";
			}
		}

		/// <summary>
		/// Builds a merchant-only batch receipt: a title, a blank line, the batch number padded to
		/// four digits, the local date and time from the helpers, and the batch total. When
		/// request.NoBatch is 0, it produces an empty receipt.
		/// </summary>
		private void MakeCloseBatch(ZenmeTec.PayFactoCAN.Utils.Json.Response transaction, IVelbeTecRequest request, int languageMerch, out string receiptMerchant)
		{
			int lineStyle = 0;
			string line = "";
			string value = "";
			string merchantText = "";
			int endLineNumberMerchant = 0;
			receiptMerchant = "";
			try
			{
				if (request.NoBatch != 0)
				{
					lineStyle = 0;
					if (languageMerch == 1)
					{
						line = "CLOSE BATCH";
					}
					else if (languageMerch == 0)
					{
						line = "FERMETURE DE LOT";
					}
					line = TextWithSpaceAtTheEnd(line, 40, centered: true);
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					BlankLine(ref merchantText, ref endLineNumberMerchant);
					lineStyle = 0;
					value = request.NoBatch.ToString("0000");
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("BATCH #: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("LOT #: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					lineStyle = 0;
					value = DateCourante() + " " + HeureCourante();
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("DATE/TIME: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("DATE/HEURE: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
					lineStyle = 0;
					// TotalAmount is in cents; for example, "150000" prints as $1500.00. A null
					// string converts to zero, and non-numeric text throws into the catch below.
					decimal total = Convert.ToDecimal(transaction.TotalAmount, CultureInfo.InvariantCulture) / 100m;
					value = "$" + total.ToString("0.00");
					if (languageMerch == 1)
					{
						line = TextWithSpaceBetween("TOTAL: ", value, 40);
					}
					else if (languageMerch == 0)
					{
						line = TextWithSpaceBetween("TOTAL: ", value, 40);
					}
					AddLineToTicket(ref merchantText, ref endLineNumberMerchant, ref lineStyle, ref line);
				}
				if (merchantText.Length > 1)
				{
					merchantText = merchantText.Substring(0, merchantText.Length - 1);
					merchantText = "{ \"LineCount\": " + endLineNumberMerchant + ", \"Lines\": [" + merchantText + "] }";
				}
				receiptMerchant = merchantText;
			}
			catch (Exception ex)
			{
				LogToFile("***Error: " + ex.ToString(), request.LogPath);
				// Lines added before the failure are still wrapped and returned, so a partial
				// receipt is kept.
				if (merchantText != "")
				{
					merchantText = merchantText.Substring(0, merchantText.Length - 1);
					merchantText = "{ \"LineCount\": " + endLineNumberMerchant + ", \"Lines\": [" + merchantText + "] }";
				}
				receiptMerchant = merchantText;
			}
		}

		/// <summary>
		/// Returns 1 only when respStat is "A" and respCode is "00" or "000". Every other pair,
		/// including nulls, gives 0.
		/// </summary>
		private int GetStatusFromRespStatAndCode(string respStat, string respCode, string logPath)
		{
			int result = 0;
			try
			{
				if (respStat == "A" && (respCode == "00" || respCode == "000"))
				{
					return 1;
				}
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + respStat + " et " + respCode + ": " + ex.ToString(), logPath);
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// The match is exact and case-sensitive on the trimmed one-letter code. Any other value
		/// maps to Unknown.
		/// </summary>
		private LanvaliaEftCardBrand GetCustomerCardType(string customerCardType)
		{
			try
			{
				return customerCardType switch
				{
					"D" => LanvaliaEftCardBrand.Debit,
					"V" => LanvaliaEftCardBrand.Visa,
					"M" => LanvaliaEftCardBrand.Mastercard,
					"A" => LanvaliaEftCardBrand.Amex,
					"I" => LanvaliaEftCardBrand.Diners,
					"O" => LanvaliaEftCardBrand.Discover,
					"J" => LanvaliaEftCardBrand.Jcb,
					_ => LanvaliaEftCardBrand.Unknown,
				};
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + customerCardType + ": " + ex.ToString(), activeLogPath);
				return LanvaliaEftCardBrand.Unknown;
			}
		}

		/// <summary>
		/// Localized brand names for the receipt. An unknown code, an unknown language, or an
		/// exception all print VISA.
		/// </summary>
		private string GetCustomerCardBrandFromCode(int language, string customerCardType)
		{
			try
			{
				if (language == 0)
				{
					return customerCardType switch
					{
						"D" => "DÉBIT", 
						"V" => "VISA", 
						"M" => "MASTERCARD", 
						"A" => "AMERICAN EXPRESS", 
						"I" => "DINERS CLUB", 
						"O" => "DISCOVER", 
						"J" => "JCB", 
						_ => "VISA", 
					};
				}
				if (language == 1)
				{
					return customerCardType switch
					{
						"D" => "DEBIT", 
						"V" => "VISA", 
						"M" => "MASTERCARD", 
						"A" => "AMERICAN EXPRESS", 
						"I" => "DINERS CLUB", 
						"O" => "DISCOVER", 
						"J" => "JCB", 
						_ => "VISA", 
					};
				}
				return "VISA";
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + customerCardType + ": " + ex.ToString(), activeLogPath);
				return "VISA";
			}
		}

		/// <summary>
		/// D, C and S map to default, chequing and savings. Unknown codes and unknown languages
		/// fall back to the default label.
		/// </summary>
		private string GetAccountTypeFromCode(int language, string accountType)
		{
			try
			{
				if (language == 0)
				{
					return accountType switch
					{
						"D" => "PAR DÉFAUT", 
						"C" => "CHÈQUES", 
						"S" => "ÉPARGNE", 
						_ => "PAR DÉFAUT", 
					};
				}
				if (language == 1)
				{
					return accountType switch
					{
						"D" => "DEFAULT", 
						"C" => "CHEQUING", 
						"S" => "SAVINGS", 
						_ => "DEFAULT", 
					};
				}
				return "DEFAULT";
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + accountType + ": " + ex.ToString(), activeLogPath);
				return "DEFAULT";
			}
		}

		private string GetTransactionDescriptionFromCode(int language, string transactionCode)
		{
			// The conversion sits outside the try. A non-numeric code therefore throws to the
			// caller instead of being logged here, and in MakeReceipt that empties the receipts.
			int code = Convert.ToInt32(transactionCode);
			try
			{
				if (language == 0)
				{
					switch (code)
					{
					default:
						return "ACHAT";
					case 3:
						return "REMBOURSEMENT";
					case 4:
					case 5:
						return "ANNULATION";
					}
				}
				if (language == 1)
				{
					switch (code)
					{
					default:
						return "PURCHASE";
					case 3:
						return "REFUND";
					case 4:
					case 5:
						return "VOID";
					}
				}
				return "PURCHASE";
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + transactionCode + ": " + ex.ToString(), activeLogPath);
				return "PURCHASE";
			}
		}

		/// <summary>
		/// Maps the one-letter entry method code to a label. Unknown codes fall back to chip, and
		/// an unknown language returns the English "CHIP".
		/// </summary>
		private string GetEntryMethodFromCode(int language, string transactionMethod)
		{
			try
			{
				if (language == 0)
				{
					return transactionMethod switch
					{
						"M" => "MANUELLE", 
						"S" => "GLISSÉE", 
						"C" => "PUCE", 
						"T" => "SANS CONTACT", 
						_ => "PUCE", 
					};
				}
				if (language == 1)
				{
					return transactionMethod switch
					{
						"M" => "MANUAL", 
						"S" => "SWIPED", 
						"C" => "CHIP", 
						"T" => "TAP", 
						_ => "CHIP", 
					};
				}
				return "CHIP";
			}
			catch (Exception ex)
			{
				LogToFile("***Error with " + transactionMethod + ": " + ex.ToString(), activeLogPath);
				return "CHIP";
			}
		}

		/// <summary>
		/// Only "E" gives English (1). "F" and any other text, case-sensitive, give French (0).
		/// </summary>
		private static int GetLanguage(string language)
		{
			int result = 0;
			if (language == "E")
			{
				result = 1;
			}
			else if (language == "F")
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// The inverse of GetLanguage. A language other than 0 or 1 gives an empty code, which is
		/// sent as an empty LanguageCode field in the queries.
		/// </summary>
		private static string GetLanguageCode(int language)
		{
			string result = "";
			if (language == 1)
			{
				result = "E";
			}
			else if (language == 0)
			{
				result = "F";
			}
			return result;
		}
	}
}
